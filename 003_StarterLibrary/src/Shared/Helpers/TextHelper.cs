using System.Linq;

namespace Starter.Shared.Helpers
{
    /// <summary>
    /// Funções de ajuste e formatação de textos
    /// </summary>
    public static class TextHelper
    {
        /// <summary>
        /// Remove os espaços das pontas e limita o texto ao tamanho informado
        /// </summary>
        public static string AdjustText(this string text, int length)
        {
            text = (text ?? string.Empty).Trim();
            return text.Length > length ? text.Substring(0, length).Trim() : text;
        }

        public static string GetNumbers(this string text)
        {
            return new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Formata CPF (000.000.000-00) ou CNPJ (00.000.000/0000-00)
        /// </summary>
        public static string DocumentFormat(this string text)
        {
            var n = GetNumbers(text);
            if (n.Length == 11) return $"{n.Substring(0, 3)}.{n.Substring(3, 3)}.{n.Substring(6, 3)}-{n.Substring(9)}";
            if (n.Length == 14) return $"{n.Substring(0, 2)}.{n.Substring(2, 3)}.{n.Substring(5, 3)}/{n.Substring(8, 4)}-{n.Substring(12)}";
            return text;
        }

        /// <summary>
        /// Formata CEP (00000-000)
        /// </summary>
        public static string ZipCodeFormat(this string text)
        {
            var n = GetNumbers(text);
            return n.Length == 8 ? $"{n.Substring(0, 5)}-{n.Substring(5)}" : text;
        }
    }
}
