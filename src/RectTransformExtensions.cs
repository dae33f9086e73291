using UnityEngine;

namespace MyExtensions
{
    // Size and corner placement of a RectTransform in its parent's local space. Each corner
    // setter moves the rect so that the named corner stands at the given point; the pivot is kept.
    public static class RectTransformExtensions
    {
        public static void SetSize(this RectTransform trans, Vector2 newSize)
        {
            trans.sizeDelta = newSize;
        }

        public static void SetLeftTopPosition(this RectTransform trans, Vector2 newPos)
        {
            SetCornerPosition(trans, newPos, 0f, 1f);
        }

        public static void SetRightTopPosition(this RectTransform trans, Vector2 newPos)
        {
            SetCornerPosition(trans, newPos, 1f, 1f);
        }

        public static void SetLeftBottomPosition(this RectTransform trans, Vector2 newPos)
        {
            SetCornerPosition(trans, newPos, 0f, 0f);
        }

        public static void SetRightBottomPosition(this RectTransform trans, Vector2 newPos)
        {
            SetCornerPosition(trans, newPos, 1f, 0f);
        }

        // corner is (0,0) for the left bottom corner and (1,1) for the right top one.
        static void SetCornerPosition(RectTransform trans, Vector2 newPos, float cornerX, float cornerY)
        {
            var size = trans.rect.size;
            trans.localPosition = new Vector3(newPos.x + (trans.pivot.x - cornerX) * size.x,
                newPos.y + (trans.pivot.y - cornerY) * size.y, trans.localPosition.z);
        }
    }
}
