using Xamarin.Forms;

namespace NORVELOR.Effects
{
    /// <summary>
    /// Removes the native border or underline of an Entry. The platform head exports the
    /// effect as "NORVELOR.BorderlessEffect" (ResolutionGroupName "NORVELOR", ExportEffect
    /// "BorderlessEffect").
    /// </summary>
    public class BorderlessEffect : RoutingEffect
    {
        public BorderlessEffect() : base("NORVELOR.BorderlessEffect")
        {
        }
    }
}
