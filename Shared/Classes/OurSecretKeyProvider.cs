namespace Shared.Classes
{
    /// <summary>
    /// Hands out the keys of encrypted archives by name. The keys are the maker's hidden strings and
    /// are not part of this source: no key is known, so every name gives null, and an encrypted
    /// archive stays unopened.
    /// </summary>
    public static class OurSecretKeyProvider
    {
        public static string getSecretKeyString(string strName)
        {
            return null;
        }
    }
}
