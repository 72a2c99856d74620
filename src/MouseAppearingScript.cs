/*
 * Each frame swaps the cursor image between a reticle and a pointer. The pointer shows only when
 * the object hit at the screen centre has an interactable tag and is close enough to the player.
 */
using UnityEngine;
using UnityEngine.UI;


public class MouseAppearingScript : MonoBehaviour
{
    [SerializeField] private Image cursorImage;
    [SerializeField] private Sprite Reticle;
    [SerializeField] private Sprite Cursor;
    [SerializeField] private Transform playerTransform;

    private void Update()
    {
        // Resets to the reticle first so that a frame with no hit never keeps the pointer.
        cursorImage.sprite = Reticle;

        if(Sych.ScreenCenterRaycast(out RaycastHit hit))
        {
            Transform hitTransform = hit.transform;
            bool InDistance = false;

            float Distance;

            // Reach depends on the tag: closed doors and clocks use a distance of 15, items and
            // notebooks use 10. Doors that are open or lack a DoorScript keep the reticle, and so
            // does every other tag.
            if (hitTransform.CompareTag("Door"))
            {
                Distance = 15;

                DoorScript doorScript = hitTransform.GetComponent<DoorScript>();
                if(doorScript != null && !doorScript.IsDoorOpen())
                {
                    InDistance = Sych.IsWithinDistanceFrom(hitTransform, playerTransform, Distance);
                }
            }
            else if (hitTransform.CompareTag("Clock"))
            {
                Distance = 15;
                InDistance = Sych.IsWithinDistanceFrom(hitTransform, playerTransform, Distance);
            }

            else if (hitTransform.CompareTag("Item") || hitTransform.CompareTag("Notebook"))
            {
                Distance = 10;
                InDistance = Sych.IsWithinDistanceFrom(hitTransform, playerTransform, Distance);
            }

            cursorImage.sprite = InDistance ? Cursor : Reticle;
        }
    }
}
