/*
 * Running version of the partners panel. It shows a runner model, words the live count for
 * runners, and moves that label to the layout the cycling view gives its virtual partner label.
 */
using Sydenor.UI.Common.Models;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersViewRunning : VirtualPartnersViewBase
	{
        protected override BaseModelView CreateModelView()
        {
			return UIRect.Create<VirtualPartnersRunnerModelView>(transform);
		}

		public override void SetRidersCount(int liveRiders, int virtualPartners = 0)
		{
			base.SetRidersCount(liveRiders, virtualPartners);
			liveRacersLabel.Text = I18n.Dashboard.Get("virtualPartnersLiveRunners", liveRiders);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			liveRacersLabel.Layout(0, 0, 0, 0, 167, 76, 0, 0);
		}
	}
}
