namespace Alnotor
{
    /// <summary>
    /// Supplies the "Core info" that Log.Write adds to each entry. The caller sets its
    /// implementation on AdvancedInfoLogProvider.Instance.
    /// </summary>
    public interface IAdvancedInfoLogProvider
    {
        string CurrentAdditionalInfo { get; }
    }
}
