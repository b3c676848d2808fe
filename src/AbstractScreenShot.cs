/*
 * Base for a component that captures the screen, uploads the capture and returns a string result
 * asynchronously, reachable through a static Instance.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace BRAMENEX
{
    public abstract class AbstractScreenShot : MonoBehaviour
    {
        public static AbstractScreenShot Instance;
        public abstract Task<string> ShotAndUploadAsync();
    }
}
