/// <summary>
/// Three player phases; Prepare is the default value.
/// </summary>
public enum PlayerState
{
    Prepare, Living, Die
}
