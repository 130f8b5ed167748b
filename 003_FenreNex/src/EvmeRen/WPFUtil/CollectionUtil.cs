/*
 * Copies a sequence into a new ObservableCollection for data binding; the copy does not follow
 * later changes to the source.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvmeRen.WPFUtil
{
    public static class CollectionUtil
    {
        /// <summary>
        /// 바인딩용 ObservableCollection 으로 복사한다
        /// </summary>
        public static ObservableCollection<T> ConvertToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
