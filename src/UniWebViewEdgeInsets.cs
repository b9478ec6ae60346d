using UnityEngine;

[System.Serializable]
public class UniWebViewEdgeInsets
{
    /// <summary>
    /// The top edge.
    /// </summary>
    public int top;

    /// <summary>
    /// The left edge.
    /// </summary>
    public int left;

    /// <summary>
    /// The bottom edge.
    /// </summary>
    public int bottom;

    /// <summary>
    /// The right edge.
    /// </summary>
    public int right;

    /// <summary>
    /// Initializes a new instance of the <see cref="UniWebViewEdgeInsets"/> class.
    /// </summary>
    /// <param name="aTop">The top value.</param>
    /// <param name="aLeft">The left value.</param>
    /// <param name="aBottom">The bottom value.</param>
    /// <param name="aRight">The right value.</param>
    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }

    // Begin all operators

    public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
    {
        // Both operators compare field values through Equals, not references.
        return object.Equals(inset1, inset2);
    }

    public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
    {
        return !object.Equals(inset1, inset2);
    }

    public override int GetHashCode ()
    {
        // Equal insets always give equal hashes, but different ones can share a hash: (1,2,3,4)
        // and (4,3,2,1) both sum to 10.
        return (top + left + bottom + right).GetHashCode ();
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        // Exact type match, so an instance of a subclass with the same values is not equal.
        if (GetType() != obj.GetType()) return false;

        UniWebViewEdgeInsets inset2 = (UniWebViewEdgeInsets)obj;

        return top == inset2.top && left == inset2.left && bottom == inset2.bottom && right == inset2.right;
    }
}
