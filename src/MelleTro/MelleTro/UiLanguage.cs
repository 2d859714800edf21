namespace MelleTro
{
    /// <summary>Jazyk rozhraní. První je výchozí.</summary>
    internal enum UiLanguage
    {
        Czech,
        English,
        Chinese
    }
}
