/// <summary>
/// The licence check: whether the key file holds a valid licence.
/// </summary>
internal static class LicenseChecker
{
    public static bool Verify()
    {
        return LicenseValidator.IsValid(KeyFileLoader.LoadTokenRecord());
    }
}
