/// <summary>
/// Tells whether a licence token is present, has its required keys and has not expired.
/// </summary>
internal static class LicenseValidator
{
    public static bool IsValid(TokenRecord? token)
    {
        return token != null && token.IsValid();
    }
}
