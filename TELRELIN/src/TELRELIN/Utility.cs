using System.Threading;

namespace TELRELIN
{
    public static class Utility
    {
        private static long s_lLast = System.DateTime.UtcNow.Ticks;

        /// <summary>
        /// A new id on every read, never the same twice in this process: time ticks, raised past the
        /// last one handed out.
        /// </summary>
        public static long lUnique
        {
            get
            {
                long now = System.DateTime.UtcNow.Ticks;
                while (true)
                {
                    long last = Interlocked.Read(ref s_lLast);
                    long next = now > last ? now : last + 1;
                    if (Interlocked.CompareExchange(ref s_lLast, next, last) == last) return next;
                }
            }
        }
    }
}
