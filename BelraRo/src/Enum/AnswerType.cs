/*
 * Enumerates answer kinds with implicit values, ShortText being zero, so inserting or reordering
 * members shifts every later number.
 */
namespace BelraRo.Enum
{
	public enum AnswerType
	{
		ShortText,
		LongText,
		ReadOnlyText,
		MobileNumber,
		SelectOptions,
		Date,
		Time,
		SelectPhotos,
		Signature,
		Barcode,
		Location,
		ButtonGroup,
		MonoSelect,
		MultiSelect,
		TwoButtonGroup,
		Image,
		Picker,
		Numerical,
		Instruction,
		AutoIncrement,
		BoolNormalCriticalUrgent,
		ThreeButtonGroup,
		NumericalBoolean,
		TableList,
		NumericalSlider,
		ListTable
	}
}
