namespace ObdaLin.Entities.App
{
    /// <summary>
    /// Enum popisující stav ostřady a jejích částí v aplikaci
    /// </summary>
    public enum DataState { Unchanged, Changed, Deleted }
}
