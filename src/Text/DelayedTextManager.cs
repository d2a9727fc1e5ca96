/*
 * Defers building LazyText until it is either queued or asked for directly. Get wraps a generator
 * in a DelayedText without running it. GenerateAsync queues that object with its manager, and each
 * GenerationSlice call dequeues one item and runs its generator. A HashSet mirrors the queue so an
 * object is not queued twice at once, and one lock guards both. Generate takes its own lock and
 * calls the generator only while GeneratedText is null, so a queued call and a direct call do not
 * both run it.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Text
{
    class DelayedTextManager
    {
        private readonly object QueueLock = new object();
        private readonly Queue<DelayedText> TextQueue = new Queue<DelayedText>();
        private readonly HashSet<DelayedText> TextSet = new HashSet<DelayedText>();

        public IDelayedText Get(Func<LazyText> generateText)
        {
            return new DelayedText(this, generateText);
        }

        /// <summary>
        /// Returns true after generating one item and false when the queue is empty, so a caller
        /// can loop until it gets false.
        /// </summary>
        public bool GenerationSlice()
        {
            DelayedText parsed = null;
            lock(QueueLock)
            {
                if(TextQueue.Count > 0)
                {
                    parsed = TextQueue.Dequeue();
                    TextSet.Remove(parsed);
                }
            }

            // Generation runs after the queue lock is released, so a slow generator does not hold
            // up threads that are queueing text.
            if(parsed != null)
            {
                parsed.Generate();
                return true;
            }
            return false;
        }

        void Queue(DelayedText delayedText)
        {
            lock(QueueLock)
            {
                if(!TextSet.Contains(delayedText))
                {
                    TextSet.Add(delayedText);
                    TextQueue.Enqueue(delayedText);
                }
            }
        }

        internal class DelayedText : IDelayedText
        {
            readonly DelayedTextManager Manager;
            readonly Func<LazyText> GenerateText;

            public LazyText GeneratedText { get; private set; }

            readonly object GenerateAsyncLock = new object();
            readonly object GenerateLock = new object();

            /// <summary>
            /// This flag is never reset, so GenerateAsync queues an object at most once in its
            /// lifetime, even after it has been dequeued.
            /// </summary>
            bool GenerateAsyncRequested = false;

            public DelayedText(DelayedTextManager manager, Func<LazyText> generateText)
            {
                Manager = manager;
                GenerateText = generateText;
            }

            public void GenerateAsync()
            {
                lock(GenerateAsyncLock)
                {
                    if(GenerateAsyncRequested)
                        return;
                    GenerateAsyncRequested = true;
                }
                Manager.Queue(this);
            }

            public void Generate()
            {
                lock(GenerateLock)
                {
                    if(GeneratedText == null)
                    {
                        GeneratedText = GenerateText();
                    }
                }
            }
        }
    } 

}
