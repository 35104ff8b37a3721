/// <summary>
/// Two-state toggle; Basic and Advanced alias Off and On, values zero and one.
/// </summary>
public enum ToggleState
{
  Off,
  On,
  Basic = Off,
  Advanced = On
}
