using System;
using System.Collections.Generic;

namespace MelreNix
{
    public static class EnumerableExtensions
    {
       /// <summary>
       /// Enumerates the sequence and calls the action for each item.
       /// </summary>
       public static void Run<T>(this IEnumerable<T> source, Action<T> action)
       {
          foreach (var item in source)
             action(item);
       }
    }
}
