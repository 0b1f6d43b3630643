/*
 * Builds the Xamarin.Forms view for a cost-centers container by passing the builder's Container to
 * a new CostCenterView.
 */
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements.CostCenters;
using NorsaLix.BaseKit.Views.Builders;

namespace NorsaLix.BaseKit.Views.CostCenters
{
    public class CostCentersViewBuilder : ContainerViewBuilder<CostCentersContainer>
    {
        public CostCentersViewBuilder(ContainerViewBuilderParams<CostCentersContainer> builderParams) : base(builderParams)
        {
            Container = Container;
        }


        /// <summary>
        /// Each call creates a new view instead of reusing an earlier one.
        /// </summary>
        public override View Build()
        {
            return new CostCenterView(Container);
        }
    }
}
