/*
 * Lays out a random subset of this object's children inside a unit square around its local origin.
 * On enable, the children are shuffled, and Unity's global random generator is then seeded from a
 * hash of the object's rounded world x and z. The seeded generator picks how many children to
 * show, between Min and Max inclusive. The first that many shuffled children are activated. Two
 * separately shuffled index arrays give each one its own x slot and z slot, plus a small jitter,
 * and each gets a random tint from TintGradient. All remaining children are deactivated.
 */
using System.Linq;
using SongsOfConquest.Client.Animation.Internal;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Map
{
    public class ObjectPlacer : MonoBehaviour
    {
        public Gradient TintGradient;
        public int Min = 1;
        public int Max = 3;
        public float xFudgeFactor = 0.25f;

        public float xSpread = 1f;
        public float zSpread = 1.5f;

        private const int _seedScramblerConstant = 289374;

        private void OnEnable()
        {
            var transforms = new Transform[transform.childCount];

            for (int i = 0; i < transform.childCount; i++)
            {
                transforms[i] = transform.GetChild(i);
            }


            transforms = transforms.OrderBy(x => Random.value).ToArray();

            Random.InitState(GetRandomSeed(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));
            // The integer overload of Random.Range excludes its upper bound, hence Max + 1.
            var random = Random.Range(Min, Max + 1);

            var xIndexArray = GetRandomizedListOrInts(random);
            var zIndexArray = GetRandomizedListOrInts(random);

            // The z jitter shrinks as more objects share the square, e.g. 3 objects gives a range
            // of 0.25.
            var zFudgeFactor = 1f / (random + 1);

            for (int i = 0; i < transforms.Length; i++)
            {
                var objectTransform = transforms[i];
                bool isActive = i < random;

                objectTransform.gameObject.SetActive(isActive);

                if (isActive)
                {
                    // Slot k of n maps to (k+1)/(n+1), which spaces objects evenly without
                    // touching the edges. For example, with n = 3, slots 0, 1 and 2 land at 0.25,
                    // 0.5 and 0.75 before scaling by xSpread.
                    float x = ((xIndexArray[i] + 1f) / (random + 1f)) * xSpread;
                    // Raises each later object by 0.01, so no two share exactly the same height.
                    float y = 0.01f * i;
                    float z = ((zIndexArray[i] + 1f) / (random + 1f)) * zSpread;

                    var xFudge = (Random.value - 0.5f) * xFudgeFactor;
                    var zFudge = (Random.value - 0.5f) * zFudgeFactor;

                    // Shifts the scaled range so it stays centred on 0.5. Subtracting 0.5 below
                    // then centres it on the origin: with xSpread 1 and n = 3, slot 1 gives 0.5 +
                    // 0 − 0.5 = 0.
                    x += (1f - xSpread) * 0.5f;
                    z += (1f - zSpread) * 0.5f;

                    objectTransform.localPosition = new Vector3(x - 0.5f + xFudge, y, z - 0.5f + zFudge);

                    // TINTS

                    Color color = TintGradient.Evaluate(Random.value);

                    var rend = objectTransform.GetComponentInChildren<SpriteRenderer>();
                    if (rend != null)
                    {
                        rend.color = color;
                    }

                    var spriteMesh = objectTransform.GetComponentInChildren<ISpriteMesh>();
                    if (spriteMesh != null)
                    {
                        spriteMesh.Color = color;
                    }

                    // END_TINTS
                }
            }
        }

        /// <summary>
        /// Returns 0 to maxInt − 1 in an order drawn from the global random generator, which is
        /// seeded by the time this is called.
        /// </summary>
        private static int[] GetRandomizedListOrInts(int maxInt)
        {
            var result = new int[maxInt];

            for (int i = 0; i < maxInt; i++)
            {
                result[i] = i;
            }

            return result.OrderBy(x => Random.value).ToArray();
        }


        /// <summary>
        /// Equal coordinates always give the same seed. The multiplications wrap on overflow under
        /// C#'s default unchecked arithmetic, and the xor-shifts mix high bits into low ones.
        /// </summary>
        private static int GetRandomSeed(int x, int y)
        {
            int n = _seedScramblerConstant + x * 374761393 + y * 668265263;
            int n2 = (n ^ (n >> 13)) * 1274126177;
            return n2 ^ (n2 >> 16);
        }
    }
}
