/*
 * Numbers the kinds of answer a form question can take, with explicit values from 1 to 28. Value
 * 18 is skipped, so casting 18 to this type yields a value that matches no named member.
 */
using System;

namespace BelraRo.Core.Enums
{
    public enum FormAnswerValueType
    {
        Boolean = 1,
        Numerical = 2,
        NumericalBool = 3,
        Text = 4,
        NumericalSlider = 5,
        DateTime = 6,
        NumericalBoolSlider = 7,
        Currency = 8,
        Temperature = 9,
        NormalCriticalUrgent = 10,
        BooleanNormalCriticalUrgent = 11,
        YesNoButtonGroup = 12,
        ImageUpload = 13,
        Signature = 14,
        TableList = 15,
        Slider = 16,
        ListTable = 17,
        Instruction = 19,
        FileUpload = 20,
        TimePicker = 21,
        AutoIncrement = 22,
        BarcodeManual = 23,
        BarcodeAuto = 24,
        Grid = 25,
        Hours = 26,
        RoutedSignature = 27,
        Checklist = 28,
    }
}
