namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Attribut servant à désigner une property qui sert de parent au displayed depth calculé à partir
/// de la property depth actuelle
/// </summary>
/// <remarks>
/// Evite d'avoir à appeler systématiquement OnDepthChanged() sur chaque property affectée. Auto-binding attendu.
/// </remarks>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class RefreshParentAttribute : Attribute
{
    /// <summary>
    /// Constructeur par défaut initialisant la profondeur de refresh.
    /// </summary>
    /// <remarks>
    /// La valeur 0 signifie une profondeur infinie
    /// La valeur 1 ne fera pas d'appel en cascade
    /// </remarks>
    public RefreshParentAttribute(int depth = 1)
    {
        // 0 means an unlimited depth and 1 means no cascade. Negative values are not checked.
        Depth = depth;
    }
        
    /// <summary>
    /// Constructeur considérant la valeur 0 comme une infinité de profondeur et 1 comme contraire.
    /// </summary>
    public RefreshParentAttribute(bool recursively)
    {
        // true maps to 0, an unlimited depth, and false maps to 1, a single level.
        Depth = recursively ? 0 : 1;
    }
        
    /// <summary>
    /// Retourne la profondeur à remonter pour lever l'évènement de depth à partir de la valeur actuelle.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item> La valeur 0 signifie une profondeur infinie </item>
    /// <item> La valeur 1 ne fera pas d'appel en cascade</item>
    /// <item> La valeur 2 appellera la profondeur actuelle +1 </item>
    /// </list>
    /// </remarks>
    public int Depth { get; }
}
