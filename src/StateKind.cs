/// <summary>
/// The icon of the first grid column that a mouse position hits.
/// </summary>
internal enum StateKind
{
    None,
    Collapse,
    CheckGroup,
    Hidden,
    Select
}
