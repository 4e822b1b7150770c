namespace PeldaRia.AR.Objects
{
    /// <summary>
    /// A still AR object (sign, gate, barricade, custom model) drawn by the renderers of its own model.
    /// </summary>
    public class SimpleRendererObject : ARObject
    {
    }
}
