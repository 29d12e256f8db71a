/// <summary>
/// File change state with explicit values 0 to 2, declared outside any namespace.
/// </summary>
public enum FileState
{
    Unchanged = 0,
    Changed = 1,
    Remove = 2
}
