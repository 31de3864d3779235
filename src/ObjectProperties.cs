/*
 * Pushes option strings and material names onto every IStringProperties component of a GameObject;
 * a null list leaves the components untouched.
 */
using System;
using UnityEngine;


    public class ObjectProperties
    {
        /// <summary>
        /// Each component receives every option, in list order.
        /// </summary>
        public static void ApplyOptions(GameObject target, string[] optList = null)
        {
            foreach (IStringProperties sp in target.GetComponents<IStringProperties>())
            {
                if (optList != null)
                {
                    foreach (string opt in optList)
                    {
                        sp.SetOption(opt);
                    }
                }
            }
        }

        public static void ApplyMaterials(GameObject target, string[] matList = null)
        {
            foreach (IStringProperties sp in target.GetComponents<IStringProperties>())
            {
                if (matList != null)
                {
                    int idx = 0;
                    foreach (string mat in matList)
                    {
                        // Only the text before the first colon is used, at the entry's list
                        // position. For example, "Wood:x" as the second entry sets material index
                        // 1 to "Wood".
                        string[] matParts = mat.Split(':');

                        sp.SetMaterial(idx, matParts[0]);
                        idx++;
                    }
                }
            }
        }
    }
