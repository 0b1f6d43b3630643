using Xamarin.Forms;

namespace NorsaLix.BaseKit.Pages
{
    public class UnderlineEffect : RoutingEffect
    {
        public const string EffectNamespace = "NorsaLixEffects";

        /// <summary>
        /// The resolved id is "NorsaLixEffects.UnderlineEffect", which platform code must export to
        /// match.
        /// </summary>
        public UnderlineEffect() : base($"{EffectNamespace}.{nameof(UnderlineEffect)}")
        {
        }
    }
}
