// Stands in for the maker's MSI helper library (Obrotro.Install), which is not in the repo: the
// related-product lookup the agent reports component versions with, through msi.dll.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotro.Install
{
    public class Product
    {
        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }
    }

    public static class MsiSupport
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_MORE_DATA = 234;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiEnumRelatedProducts(string upgradeCode, int reserved, int index, StringBuilder productCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(string product, string property, StringBuilder value, ref int valueLength);

        /// <summary> The installed products that carry the given upgrade code. </summary>
        public static List<Product> EnumRelatedProducts(string upgradeCode)
        {
            var products = new List<Product>();
            var productCode = new StringBuilder(39);
            for (int index = 0; MsiEnumRelatedProducts(upgradeCode, 0, index, productCode) == ERROR_SUCCESS; index++)
            {
                var code = productCode.ToString();
                products.Add(new Product
                {
                    ProductCode = code,
                    ProductName = GetProductInfo(code, "ProductName"),
                    ProductVersion = GetProductInfo(code, "VersionString")
                });
            }
            return products;
        }

        private static string GetProductInfo(string productCode, string property)
        {
            int length = 256;
            var value = new StringBuilder(length);
            int result = MsiGetProductInfo(productCode, property, value, ref length);
            if (result == ERROR_MORE_DATA)
            {
                value = new StringBuilder(++length);
                result = MsiGetProductInfo(productCode, property, value, ref length);
            }
            return result == ERROR_SUCCESS ? value.ToString() : string.Empty;
        }
    }
}
