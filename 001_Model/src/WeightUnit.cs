/// <summary>
/// Two-value enum; an unset WeightUnit defaults to Kg, whose value is zero.
/// </summary>
public enum WeightUnit
{
	Kg,
	Gr
}
