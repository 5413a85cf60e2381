/*
 * Two form kinds; UserForm is zero and so the default value.
 */
namespace BelraRo.Enum
{
    public enum FormTypes
    {
        UserForm,
        JobForm
    }
}
