/// <summary>
/// Dialog ids passed to DialogOk/DialogYesNo.Show; None is 0, the id every other caller passes.
/// </summary>
public enum DialogId
{
    None,
}
