/*
 * Moves four margin sprites onto the edges of the world bounds on the first LateUpdate, then on
 * the next one disables each sprite's sorter and turns itself off. Top and bottom sit centred in X
 * on the upper and lower edges; left and right sit at the top-left and top-right corners.
 */
using UnityEngine;

public class CYEMarginRecompose : MonoBehaviour 
{
    public SpriteRenderer TopMargin;
    public SpriteRenderer BottomMargin;
    public SpriteRenderer LeftMargin;
    public SpriteRenderer RightMargin;

    bool WasDisableSorters = false;
    bool WasRecompose = false;

    void LateUpdate()
    {
        // The positioning block comes after this one, so this branch first runs on the LateUpdate
        // after positioning.
        if(!WasDisableSorters && WasRecompose)
        {
            CYESpriteSorter Sorter = null;

            if (TopMargin)
            {
                Sorter = TopMargin.GetComponent<CYESpriteSorter>();
                if (Sorter)
                {
                    Sorter.enabled = false;
                }
            }
            if (BottomMargin)
            {
                Sorter = BottomMargin.GetComponent<CYESpriteSorter>();
                if (Sorter)
                {
                    Sorter.enabled = false;
                }
            }
            if (LeftMargin)
            {
                Sorter = LeftMargin.GetComponent<CYESpriteSorter>();
                if (Sorter)
                {
                    Sorter.enabled = false;
                }
            }

            if (RightMargin)
            {
                Sorter = RightMargin.GetComponent<CYESpriteSorter>();
                if (Sorter)
                {
                    Sorter.enabled = false;
                }
            }

            // Disabling the component stops further LateUpdate calls once both steps are done.
            enabled = false;

            WasDisableSorters = true;
        }

        if (!WasRecompose)
        {
            if (TopMargin)
            {
                // Starts from the bounds' maximum corner and replaces X with the centre: bounds
                // 0..10 by 0..6 put the top margin at (5, 6, 0).
                Vector3 NewTopMarginPos = CYEWorldController.Get().GlobalBounds.max;
                NewTopMarginPos.x = CYEWorldController.Get().GlobalBounds.center.x;
                // Z is set to 0 whatever depth the bounds have.
                NewTopMarginPos.z = 0;
                TopMargin.transform.position = NewTopMarginPos;
            }

            if (BottomMargin)
            {
                Vector3 NewBottomMarginPos = CYEWorldController.Get().GlobalBounds.min;
                NewBottomMarginPos.x = CYEWorldController.Get().GlobalBounds.center.x;
                NewBottomMarginPos.z = 0;

                BottomMargin.transform.position = NewBottomMarginPos;
            }

            if (LeftMargin)
            {
                Vector3 NewLeftMarginPos = CYEWorldController.Get().GlobalBounds.min;
                NewLeftMarginPos.y = CYEWorldController.Get().GlobalBounds.max.y;
                NewLeftMarginPos.z = 0;

                LeftMargin.transform.position = NewLeftMarginPos;
            }

            if (RightMargin)
            {
                Vector3 NewRightMarginPos = CYEWorldController.Get().GlobalBounds.max;
                NewRightMarginPos.y = CYEWorldController.Get().GlobalBounds.max.y;
                NewRightMarginPos.z = 0;

                RightMargin.transform.position = NewRightMarginPos;
            }

            WasRecompose = true;
        }
    }
}
