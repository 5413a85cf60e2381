/*
 * Exposes one fixed marker string, "##YOURNAME##", as a static property.
 */
namespace BelraRo.Core.Utilities
{
    public static class FormQuestionEnum
    {
        public static string YourName { get { return "##YOURNAME##"; } }
              
    }
}
