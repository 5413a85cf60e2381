/*
 * Exposes two fixed strings, a category name and a question text, as static properties.
 */
namespace BelraRo.Core.Utilities
{
    public static class FormCategoryEnum
    {
        public static string Name { get { return "Form Reference"; } }

        public static string Question { get { return "Description"; } }

    }
}
