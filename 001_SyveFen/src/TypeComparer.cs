/*
 * Tests whether two Type objects match in structure. By-ref, pointer and array wrappers must agree
 * on both sides, arrays also in rank, and are peeled off recursively. Constructed generic types
 * are then reduced to their definitions and compared by reference, so List<int> and List<string>
 * count as equivalent while int[] and int[,] do not.
 */
using System;

internal static class TypeComparer
    {
        public static bool AreTypesEquivalent(Type type1, Type type2)
        {
            // This also catches two nulls; if only one side is null, the next check returns false.
            if (ReferenceEquals(type1, type2))
            {
                return true;
            }

            if (type1 == null || type2 == null)
            {
                return false;
            }

            if (type1.IsByRef)
            {
                if (!type2.IsByRef)
                {
                    return false;
                }
                return AreTypesEquivalent(type1.GetElementType(), type2.GetElementType());
            }

            if (type2.IsByRef)
            {
                return false;
            }

            if (type1.IsPointer)
            {
                if (!type2.IsPointer)
                {
                    return false;
                }
                return AreTypesEquivalent(type1.GetElementType(), type2.GetElementType());
            }

            if (type2.IsPointer)
            {
                return false;
            }

            if (type1.IsArray)
            {
                if (!type2.IsArray)
                {
                    return false;
                }
                if (type1.GetArrayRank() != type2.GetArrayRank())
                {
                    return false;
                }
                return AreTypesEquivalent(type1.GetElementType(), type2.GetElementType());
            }

            if (type2.IsArray)
            {
                return false;
            }

            // Type arguments are dropped here, so they never affect the result.
            if (type1.IsGenericType && !type1.IsGenericTypeDefinition)
            {
                type1 = type1.GetGenericTypeDefinition();
            }

            if (type2.IsGenericType && !type2.IsGenericTypeDefinition)
            {
                type2 = type2.GetGenericTypeDefinition();
            }

            // Types reaching this point match only when they are the same Type instance.
            if (ReferenceEquals(type1, type2))
            {
                return true;
            }

            return false;
        }
    }
