/*
 * Supplies the RunnerModelView base with a fixed position, a 165-degree yaw and a size of 90.
 */
using Sydenor.UI.Common.Models;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners {
  public class VirtualPartnersRunnerModelView : RunnerModelView {

    protected override Vector3 GetModelPosition() {
      return new Vector3(60, -190, -100);
    }

    protected override Quaternion GetModelRotation() {
      return Quaternion.Euler(0, 165, 0);
    }

    protected override int GetModelSize() {
      return 90;
    }

  }
}
