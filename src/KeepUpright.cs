/*
 * Each frame after animation, discards pitch and roll and restores the world yaw read at Start.
 */
using UnityEngine;


namespace MegaScavenger
{
    //Keeps its object level, turned only about the vertical axis it started with.
    public class KeepUpright : MonoBehaviour
    {
        float yaw;

        void Start ()
        {
            yaw = transform.eulerAngles.y;
        }

        void LateUpdate ()
        {
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }
    }
}
