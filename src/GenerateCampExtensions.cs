using HarmonyLib;
using UnityEngine;

namespace BugFixes
{
    static class GenerateCampExtensions
    {
        // The game's FindPos(rand) with a sphere of the given radius; a miss gives the default hit.
        public static RaycastHit FindPos(this GenerateCamp camp, ConsistentRandom rand, float sphereRadius)
        {
            float campRadius = (float)AccessTools.Field(typeof(GenerateCamp), "campRadius").GetValue(camp);
            double angle = rand.NextDouble() * 2 * System.Math.PI;
            double distance = rand.NextDouble() * campRadius;
            Vector3 origin = camp.transform.position + new Vector3((float)(System.Math.Cos(angle) * distance), 200, (float)(System.Math.Sin(angle) * distance));
            Physics.SphereCast(origin, sphereRadius, Vector3.down, out RaycastHit hit, 400, camp.whatIsGround);
            return hit;
        }
    }
}
