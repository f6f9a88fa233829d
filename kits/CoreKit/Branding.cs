namespace TELTATRO.CoreKit
{
    /// <summary>Product branding of messages.</summary>
    public static class Branding
    {
        /// <summary>Placeholder for the product name in messages.</summary>
        private const string ProductNamePlaceholder = "%ProductName%";

        private const string ProductName = "Catapult";

        /// <summary>The message with the product-name placeholder replaced.</summary>
        public static string GetBrandedString(string s)
        {
            return s == null ? null : s.Replace(ProductNamePlaceholder, ProductName);
        }
    }
}
