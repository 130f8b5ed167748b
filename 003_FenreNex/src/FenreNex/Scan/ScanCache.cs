/*
 * Pairs a testId with a useTime short-date string; the one-argument constructor and UpdateUseTime
 * both stamp today's date in the current culture's short format.
 */
using System;

namespace FenreNex.Scan
{
    public class ScanCache
    {
        public string testId { get; set; }
        public string useTime { get; set; }

        /// <summary>
        /// Leaves both properties null.
        /// </summary>
        public ScanCache()
        {

        }

        public ScanCache(string testId)
        {
            this.testId = testId;
            this.useTime = DateTime.Now.ToShortDateString();
        }

        public ScanCache(string testId,string useTime)
        {
            this.testId = testId;
            this.useTime = useTime;
        }

        public void UpdateUseTime()
        {
            this.useTime = DateTime.Now.ToShortDateString();
        }
    }
}
