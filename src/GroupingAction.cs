/// <summary>
/// What AppSettings.ApplyCheckAction does with the given entries: toggle, check (Group) or uncheck (Ungroup).
/// </summary>
public enum GroupingAction
{
    Toggle,
    Group,
    Ungroup
}
