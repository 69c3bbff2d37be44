/// <summary>
/// Increase and Add add flat value; Multiply values are fractions summed into one factor (0.2 = +20%);
/// MultiplySeperate values each multiply on their own.
/// </summary>
public enum ModifierType
{
    Increase,
    Multiply,
    MultiplySeperate,
    Add,
}
