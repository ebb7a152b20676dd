/// <summary>
/// Compares two int arrays element by element. The same reference, including both null, counts as
/// equal; a single null, different lengths or any differing element does not.
/// </summary>
internal static class ArrayComparer
{
    public static bool ArraysEqual(int[] first, int[] second)
    {
        if (first == second)
        {
            return true;
        }

        if (first == null ||
            second == null)
        {
            return false;
        }

        if (first.Length != second.Length)
        {
            return false;
        }

        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }

        return true;
    }
}
