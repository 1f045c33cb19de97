/*
 * Defines a mutable three-float vector and a triangle record that holds three integer indices,
 * plus a private cross-product helper.
 */
namespace Navisworks_MobileView
{
    public class float3
    {
        public float x;
        public float y;
        public float z;
        public float3(float x, float y, float z) { this.x= x; this.y= y; this.z= z; }
    }
    
    public class tridata
    {
        public int[] Indices;

        /// <summary>
        /// Returns the cross product o × s as a new vector, so operand order flips its sign; for
        /// example, (1,0,0) × (0,1,0) gives (0,0,1).
        /// </summary>
        private float3 crs_prod(float3 o, float3 s)
        {
            return new float3(
                o.y*s.z - o.z*s.y, 
                o.z*s.x - o.x*s.z,
                o.x*s.y - o.y*s.x
                );
        }

        /// <summary>
        /// Sizes Indices to exactly three slots, all zero until the caller assigns them.
        /// </summary>
        public tridata() { Indices = new int[3]; }
    }
}
