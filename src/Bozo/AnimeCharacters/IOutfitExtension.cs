namespace Bozo.AnimeCharacters
{
    /// <summary>
    /// Non-generic base of IOutfitExtension&lt;T&gt;, so extensions of any type can be kept together.
    /// </summary>
    public interface IOutfitExtension
    {
    }
}
