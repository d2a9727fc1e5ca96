/*
 * Memoizes a string-to-string function: Map returns the stored output for an input it has seen
 * before, and otherwise calls the function and keeps the result. A lock is shared by all callers,
 * and entries are never removed, so memory grows with each distinct input.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Memory
{
    public class CachedStringOperation
    {
        private Func<string, string> Operation;
        private Dictionary<string, string> InputOutputMap = new Dictionary<string, string>();
        private object Lock = new object();

        public CachedStringOperation(Func<string, string> operation)
        {
            Operation = operation;
        }

        public string Map(string input)
        {
            lock (Lock)
            {
                string output;
                if (!InputOutputMap.TryGetValue(input, out output))
                {
                    output = Operation(input);
                    InputOutputMap[input] = output;
                }
                return output;
            }
        }
    }
}
