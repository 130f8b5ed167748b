using System;
using System.Reflection;

namespace EvmeRen.Util
{
    public static class ArrayUtil
    {
        public static T[] ExtractPropertyValueArray<T>(object[] objects, string propertyName)
        {
            int length = objects.Length;
            T[] results = new T[length];
            // An empty input returns an empty array without touching reflection.
            if (length == 0)
                return results;
            // The property is looked up once, on the first element's runtime type, so every
            // element must have that property; a null first element or an unknown name throws.
            PropertyInfo pi = objects[0].GetType().GetProperty(propertyName);
            for (int index = 0; index < length; index++)
            {
                results[index] = (T)pi.GetValue(objects[index], null);
            }
            return results;
        }

        public static bool IsNullOrEmpty(object[] array)
        {
            return array == null || array.Length == 0;
        }

        #region Merge

        /// <summary>
        /// 두 배열을 병합하여 하나의 배열로 만든다.
        /// </summary>
        /// <typeparam name="T">배열을 구성하는 타입</typeparam>
        /// <param name="arr1">앞쪽으로 붙일 대상 배열</param>
        /// <param name="arr2">뒤쪽으로 붙일 대상 배열</param>
        /// <returns>두 배열이 결합된 새로운 배열</returns>
        public static T[] Merge<T>(T[] arr1, T[] arr2)
        {
            // 대상 배열의 길이를 구한다.
            int length1 = arr1.Length;
            int length2 = arr2.Length;
            // 새로운 배열을 생성한다.
            T[] arrConcat = new T[length1 + length2];
            // 배열을 복사한다. (원본 배열, 복사받을 배열, 시작 인덱스)
            Array.Copy(arr1, arrConcat, length1);
            // 배열을 복사한다. (원본 배열, 시작 인덱스, 복사받을 배열, 시작 인덱스, 복사할 배열 크기)
            Array.Copy(arr2, 0, arrConcat, length1, length2);
            return arrConcat;
        }

        /// <summary>
        /// 배열 앞쪽으로 객체를 추가한다
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="arr2"></param>
        /// <returns></returns>
        public static T[] Merge<T>(T obj, T[] arr2)
        {
            // 대상 배열의 길이를 구한다.
            int length = arr2.Length;
            // 새로운 배열을 생성한다.
            T[] arr = new T[1 + length];
            arr[0] = obj;
            // 배열을 복사한다. (원본 배열, 복사받을 배열, 시작 인덱스)
            Array.Copy(arr2, 0, arr, 1, length);
            return arr;
        }

        /// <summary>
        /// 배열 뒤쪽으로 객체를 추가한다
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr1"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T[] Merge<T>(T[] arr1, T obj)
        {
            // 대상 배열의 길이를 구한다.
            int length1 = arr1.Length;
            // 새로운 배열을 생성한다.
            T[] newArray = new T[length1 + 1];
            // 배열을 복사한다.
            Array.Copy(arr1, newArray, length1);
            newArray[length1] = obj;
            return newArray;
        }

        #endregion Merge

        #region Move

        /// <summary>
        /// Shifts the items between from and to by one step toward from, then puts the moved item
        /// at to. Example: [a,b,c,d], from 0 to 2 gives [b,c,a,d].
        /// </summary>
        public static void Move<T>(T[] arr, int from, int to)
        {
            T val = arr[from];
            if (from < to)
            {
                for (int i = from; i < to; i++) arr[i] = arr[i + 1];
            }
            else if (from > to)
            {
                for (int i = from; i > to; i--) arr[i] = arr[i - 1];
            }
            arr[to] = val;
        }

        #endregion Move

        #region Equals

        /// <summary>
        /// Pre-check result: 1 means equal, 0 means not equal, -1 means both arrays exist, are
        /// distinct, have the same length, and still need an element-by-element compare. Two nulls
        /// count as equal.
        /// </summary>
        public static int _Equals<T>(T[] a1, T[] a2)
        {
            // null 체크
            if (a1 == null) return a2 == null ? 1 : 0;
            // a2 null 체크
            else if (a2 == null) return 0;
            // 메모리상 같은 객체인지 체크
            else if (a1 == a2) return 1;
            // 객체 배열 길이가 다른지 체크
            if (a1.Length != a2.Length) return 0;
            // 그 외
            return -1;
        }

        public static bool Equals(byte[] a1, byte[] a2)
        {
            // 전처리 체크
            int effected = ArrayUtil._Equals(a1, a2);
            // Falling through means -1, so a2 has a1's length and indexing it by a1's bounds stays
            // in range.
            switch (effected)
            {
                case 0: return false;
                case 1: return true;
            }
            // 바이트 배열 비교
            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i]) return false;
            }
            return true;
        }

        #endregion Equals
    }
}
