/*
 * Keeps the guide point last given to SetPoint in one shared instance. The teleport searches every
 * active GuidePoint and moves the local player to the one nearest in straight-line distance,
 * taking its rotation too.
 */
using UnityEngine;

namespace BRAMENEX
{
    /// <summary>
    /// Knows the tour point the player reached last.
    /// </summary>
    public class GuidePointManager
    {
        public static GuidePointManager Instance { get; } = new GuidePointManager();

        public GuidePoint CurrentPoint { get; private set; }

        public void SetPoint(GuidePoint point)
        {
            CurrentPoint = point;
        }

        public void TeleportToNearestPoint()
        {
            var player = LocalPlayer.Instance.Transform;
            GuidePoint nearest = null;
            foreach (var point in Object.FindObjectsOfType<GuidePoint>())
            {
                // Distance is full 3D, and on a tie the point found first is kept.
                if (nearest == null || Vector3.Distance(point.transform.position, player.position) <
                    Vector3.Distance(nearest.transform.position, player.position))
                    nearest = point;
            }

            // With no active GuidePoint the player stays put.
            if (nearest != null) LocalPlayer.Instance.Teleport(nearest.transform.position, nearest.transform.rotation);
        }
    }
}
