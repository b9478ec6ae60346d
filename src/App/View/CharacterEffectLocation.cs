/*
 * Resolves a body or attachment slot name, given as a string, to one of the GameObjects assigned
 * in the inspector. Awake copies every public slot field into a dictionary keyed by a private enum
 * whose members carry the same names. GetAttachObject then matches the string against those enum
 * names and returns the stored object. Lookups must come after Awake: before it the dictionary is
 * empty and the indexer throws. Both an unknown name and a slot left unassigned give null.
 */
using System;
using UnityEngine;

namespace App.View
{
    public class CharacterEffectLocation : MonoBehaviour
    {
        public GameObject Root;
        public GameObject Hips;
        public GameObject LeftUpLeg;
        public GameObject LeftLeg;
        public GameObject LeftFoot;
        public GameObject RightUpLeg;
        public GameObject RightLeg;
        public GameObject RightFoot;
        public GameObject Spine;
        public GameObject Head;
        public GameObject LeftArm;
        public GameObject LeftForeArm;
        public GameObject LeftHand;
        public GameObject RightArm;
        public GameObject RightForeArm;
        public GameObject RightHand;
        public GameObject LeftHandWeapons;
        public GameObject RightHandWeapons;
        public GameObject Shadow;

        /// <summary>
        /// Member names double as the lookup strings, so renaming a member changes which string
        /// finds its slot.
        /// </summary>
        enum AttachObject
        {
            Root,
            Hips,
            LeftUpLeg,
            LeftLeg,
            LeftFoot,
            RightUpLeg,
            RightLeg,
            RightFoot,
            Spine,
            Head,
            LeftArm,
            LeftForeArm,
            LeftHand,
            RightArm,
            RightForeArm,
            RightHand,
            LeftHandWeapons,
            RightHandWeapons,
            Shadow
        }

        private System.Collections.Generic.Dictionary<AttachObject, GameObject> attachDic = new System.Collections.Generic.Dictionary<AttachObject, GameObject>();

        /// <summary>
        /// Every member gets an entry, even when its field is unassigned, so the indexer in
        /// GetAttachObject never misses a key once this has run.
        /// </summary>
        private void Awake()
        {
            attachDic.Add(AttachObject.Root, Root);
            attachDic.Add(AttachObject.Hips, Hips);
            attachDic.Add(AttachObject.LeftUpLeg, LeftUpLeg);
            attachDic.Add(AttachObject.LeftLeg, LeftLeg);
            attachDic.Add(AttachObject.LeftFoot, LeftFoot);
            attachDic.Add(AttachObject.RightUpLeg, RightUpLeg);
            attachDic.Add(AttachObject.RightLeg, RightLeg);
            attachDic.Add(AttachObject.RightFoot, RightFoot);
            attachDic.Add(AttachObject.Spine, Spine);
            attachDic.Add(AttachObject.Head, Head);
            attachDic.Add(AttachObject.LeftArm, LeftArm);
            attachDic.Add(AttachObject.LeftForeArm, LeftForeArm);
            attachDic.Add(AttachObject.LeftHand, LeftHand);
            attachDic.Add(AttachObject.RightArm, RightArm);
            attachDic.Add(AttachObject.RightForeArm, RightForeArm);
            attachDic.Add(AttachObject.RightHand, RightHand);
            attachDic.Add(AttachObject.LeftHandWeapons, LeftHandWeapons);
            attachDic.Add(AttachObject.RightHandWeapons, RightHandWeapons);
            attachDic.Add(AttachObject.Shadow, Shadow);
        }

        public GameObject GetAttachObject(string attach_name)
        {
            // Scans all 19 members and compares with exact, case-sensitive string equality. For
            // example, "Head" returns the Head object, while "head" matches nothing and yields
            // null.
            var allAttachObjectName = Enum.GetValues(typeof(AttachObject));
            foreach (AttachObject attach_object in allAttachObjectName)
            {
                if ((attach_object.ToString() == attach_name))
                {
                    GameObject obj = attachDic[attach_object];
                    // Unity's overloaded == also treats a destroyed object as null, so a removed
                    // slot falls through to the same null result as no match.
                    if (obj == null)
                    {
                        break;
                    }
                    else
                    {
                        return attachDic[attach_object];
                    }
                }
            }
            return null;
        }

    }
}
