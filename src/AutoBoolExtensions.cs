using DuplicateSearcher.Enums;

// Perform enumeration value check more orderly and concise
public static class AutoBoolExtensions
{
    public static bool IsYes(this AutoBool autoBool) => autoBool == AutoBool.Yes;

    public static bool IsNo(this AutoBool autoBool) => autoBool == AutoBool.No;

    public static bool IsAuto(this AutoBool autoBool) => autoBool == AutoBool.Auto;
}
