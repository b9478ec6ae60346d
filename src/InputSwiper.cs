/*
 * Detects a quick swipe between pointer down and pointer up on this object and raises one
 * directional callback for the configured axis. OnPointerDown records the press time. OnPointerUp
 * divides the travel from the press position by the elapsed time and drops gestures slower than
 * 100 units per second. It then requires the travel to lie within 20 degrees of the axis direction
 * it points along.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputSwiper : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private Direction direction;
    private enum Direction
    {
        Vertical,
        Horizontal,
    }

    public Action onSwipeUp, onSwipeDown, onSwipeLeft, onSwipeRight;

    private const float ThresholdSpeed = 100f;

    private float dragTime; //ドラック開始時に一度だけ呼ばれる
    public void OnPointerDown(PointerEventData eventData)
    {
        dragTime = Time.time;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Vector2 disVec = eventData.position - eventData.pressPosition;

        float t = Time.time - dragTime;
        // For example, 300 units in 0.5 s gives a speed of 600, which passes the threshold.
        float speed = disVec.magnitude / t;
        if (speed < ThresholdSpeed)
        {
            return;
        }

        // A swipe along the other axis still reaches here, but it fails the angle check and fires
        // nothing.
        switch (direction)
        {
            case Direction.Horizontal:
                HorizontalSwipe(disVec);
                break;
            case Direction.Vertical:
                VerticalSwipe(disVec);
                break;
        }
    }

    /// <summary>
    /// Travel of exactly zero along x fires no callback.
    /// </summary>
    private void HorizontalSwipe(Vector2 pos)
    {
        if (pos.x > 0)
        {
            if (CheckAngle(Vector2.right, pos))
            {
                if (onSwipeRight != null)
                {
                    onSwipeRight();
                }
            }
        }
        else if (pos.x < 0)
        {
            if (CheckAngle(Vector2.left, pos))
            {
                if (onSwipeLeft != null)
                {
                    onSwipeLeft();
                }
            }
        }
    }

    private void VerticalSwipe(Vector2 pos)
    {
        if (pos.y > 0)
        {
            if (CheckAngle(Vector2.up, pos))
            {
                if (onSwipeUp != null)
                {
                    onSwipeUp();
                }
            }
        }
        else if (pos.y < 0)
        {
            if (CheckAngle(Vector2.down, pos))
            {
                if (onSwipeDown != null)
                {
                    onSwipeDown();
                }
            }
        }
    }

    private bool CheckAngle(Vector2 v1, Vector2 v2)
    {
        float angle = Vector2.Angle(v1, v2);
        // Travel of (100, 30) is about 16.7 degrees from right and fires onSwipeRight; (100, 40),
        // at about 21.8 degrees, fires nothing.
        return angle <= 20f;
    }
}
