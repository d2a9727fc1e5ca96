/*
 * Builds text in pooled StringBuilder buffers so that repeated formatting creates little garbage.
 * TextBuilder objects are taken with Get and returned with Dispose, and each holds one
 * StringBuilder drawn from a tier of pools keyed by capacity. Most writes first call
 * EnsureHasAdditionalCapacity, which swaps in a larger pooled buffer and releases the old one
 * rather than letting StringBuilder grow by itself. All static pools and lookup tables sit behind
 * one lock. On top of this come digit-by-digit number formatting and character loops for
 * insertion, replacement, searching and case changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Memory{public class TextBuilder : IDisposable
{
    /// <summary>
    /// Buffers start at 32 characters. 5 is the bit position of 32, and it is subtracted from a
    /// capacity's bit position to get that capacity's tier index.
    /// </summary>
    private const int MinCapacity = 32, MinCapacityIs2ToPowerOf = 5;
    /// <summary>
    /// The limit enforced by EnsureHasAdditionalCapacity: a request past 256 * 1024 characters
    /// throws instead of growing.
    /// </summary>
    public const int MaxCapacity = 256 * 1024;
    private const int MaxCapacityIs2ToPowerOf = 18;
    /// <summary>
    /// Each capacity tier keeps at most 128 idle StringBuilders, and the TextBuilder pool keeps at
    /// most 128 idle instances. Anything beyond that is left to the garbage collector.
    /// </summary>
    private const int MaxRetainedSBPerCapacityTier = 128, MaxRetainedTextBuilders = 128;

    private static object LockObj = new object();
    private static List<TextBuilder> TextBuilderPool = new List<TextBuilder>(MaxRetainedTextBuilders);
    /// <summary>
    /// Indexed by requested capacity; holds the capacity that a new StringBuilder for that request
    /// is created with. It grows together with CapacityToStringBuilderPool, which maps the same
    /// index to its tier.
    /// </summary>
    private static List<int> RoundedUpCapacity = new List<int>();
    private static List<int> CapacityToStringBuilderPool = new List<int>();
    private static List<List<StringBuilder>> StringBuilderSubPoolList = new List<List<StringBuilder>>((MaxCapacityIs2ToPowerOf - MinCapacityIs2ToPowerOf) + 1);

    static TextBuilder()
    {
        // Creates tier 0 plus table entries for capacities 0 through 32, all mapping to a
        // 32-character buffer in that tier, so small requests need no table growth.
        StringBuilderSubPoolList.Add(new List<StringBuilder>(MaxRetainedSBPerCapacityTier));
        for (int i = 0; i <= MinCapacity; ++i)
        {
            RoundedUpCapacity.Add(MinCapacity);
            CapacityToStringBuilderPool.Add(0);
        }

    }

    public static TextBuilder Get()
    {
        // One static lock guards both pools and the lookup tables. GetStringBuilder takes the same
        // lock again while it is held, which works because C# locks are reentrant on the same
        // thread.
        lock (LockObj)
        {
            int i = TextBuilderPool.Count - 1;
            TextBuilder tb;
            if (i < 0)
            {
                tb = new TextBuilder();
            }
            else
            {
                tb = TextBuilderPool[i];
                // Pooled instances hold no buffer while idle, so a fresh minimum-size buffer is
                // taken on the way out.
                tb.Buffer = GetStringBuilder(MinCapacity);
                tb.IsInPool = false;
                TextBuilderPool.RemoveAt(i);
            }

            return tb;
        }
    }


    private static void Release(TextBuilder textBuilder)
    {
        lock (LockObj)
        {
            {
                // A builder already marked as pooled returns at once, which makes a second Dispose
                // do nothing.
                if (textBuilder.IsInPool)
                {
                    return;
                }
            }

            // The buffer goes back first and the reference is cleared, so an idle TextBuilder
            // keeps no text alive. When the pool is full, the instance is still marked as pooled
            // but is dropped.
            Release(textBuilder.Buffer);
            textBuilder.Buffer = null;
            textBuilder.IsInPool = true;

            if (TextBuilderPool.Count >= MaxRetainedTextBuilders)
            {
                return;
            }

            TextBuilderPool.Add(textBuilder);
        }
    }


    private static StringBuilder GetStringBuilder(int capacity)
    {
        lock (LockObj)
        {
            // A request past the end of the tables extends them first, up to the value the helper
            // rounds the request to.
            if (capacity >= RoundedUpCapacity.Count)
            {
                EnsureCapacityCanBeHandled(capacity);
            }

            // On a miss, the new builder is sized by RoundedUpCapacity rather than by the raw
            // request; for example, a request of 20 gets a 32-character builder.
            List<StringBuilder> pool = StringBuilderSubPoolList[CapacityToStringBuilderPool[capacity]];

            int i = pool.Count - 1;
            StringBuilder sb;
            if (i < 0)
            {
                sb = new StringBuilder(RoundedUpCapacity[capacity]);
            }
            else
            {
                sb = pool[i];
                pool.RemoveAt(i);
            }

            return sb;
        }
    }


    private static void Release(StringBuilder stringBuilder)
    {
        lock (LockObj)
        {
            {
                // Only builders whose capacity is inside the tables and equals its own rounded
                // value are pooled. A capacity of 32 passes; any other capacity that is not its
                // own RoundedUpCapacity entry is left for the garbage collector.
                if (stringBuilder.Capacity >= RoundedUpCapacity.Count || RoundedUpCapacity[stringBuilder.Capacity] != stringBuilder.Capacity)
                {
                    return;
                }
            }

            stringBuilder.Length = 0;
            List<StringBuilder> pool = StringBuilderSubPoolList[CapacityToStringBuilderPool[stringBuilder.Capacity]];

            if (pool.Count >= MaxRetainedSBPerCapacityTier)
            {
                return;
            }

            pool.Add(stringBuilder);
        }
    }


    private static void EnsureCapacityCanBeHandled(int maxCapacity)
    {
        // The requested size is rounded up by the helper, then table entries are filled for every
        // capacity from the current end up to that value.
        maxCapacity = Telmetra.StarDynasties.Engine.Utility.ExtraMath.GetNextLargerOrEqualPowerOf2(maxCapacity);

        for (int capacity = CapacityToStringBuilderPool.Count; capacity <= maxCapacity; ++capacity)
        {
            int roundedUpCapacity, highestBitPos;
            Telmetra.StarDynasties.Engine.Utility.ExtraMath.GetNextLargerOrEqualPowerOf2(capacity, out roundedUpCapacity, out highestBitPos);
            RoundedUpCapacity.Add(roundedUpCapacity);
            // The tier index is the bit position minus 5, which lines up with the static
            // constructor's tier 0 for capacities up to 32.
            int capacityIndex = highestBitPos - TextBuilder.MinCapacityIs2ToPowerOf;
            CapacityToStringBuilderPool.Add(capacityIndex);

            // Capacities are visited in increasing order, so a new tier is added the first time
            // its index appears, and StringBuilderSubPoolList stays indexable by tier.
            if (capacityIndex >= StringBuilderSubPoolList.Count)
            {
                StringBuilderSubPoolList.Add(new List<StringBuilder>(MaxRetainedSBPerCapacityTier));
            }
        }
    }

    /// <summary>
    /// Null while the builder sits in the pool. Appending through it directly skips
    /// EnsureHasAdditionalCapacity; if that changes its capacity to a value that is not its own
    /// RoundedUpCapacity entry, Release drops it instead of pooling it.
    /// </summary>
    public StringBuilder Buffer { get; private set; }
    public int Length { get { return Buffer.Length; } }
    public char this[int i]
    {
        get
        {
            return Buffer[i];
        }

        set
        {
            Buffer[i] = value;
        }
    }

    private TextBuilder()
    {
        Buffer = GetStringBuilder(MinCapacity);
        IsInPool = false;
    }


    public override string ToString()
    {
        return Buffer.ToString();
    }

    public void Dispose()
    {
        // Returns the buffer and this instance to the pools. Members that read Buffer fail
        // afterwards, since it is then null.
        Release(this);
    }

    private bool IsInPool;

    #region Append

    public TextBuilder Append(char value)
    {
        EnsureHasAdditionalCapacity(1);

        Buffer.Append(value);
        return this;
    }

    public TextBuilder Append(char value, int repeatCount)
    {
        EnsureHasAdditionalCapacity(repeatCount);

        Buffer.Append(value, repeatCount);
        return this;
    }

    public TextBuilder Append(string value)
    {
        if (value == null)
        {
            return this;
        }

        EnsureHasAdditionalCapacity(value.Length);

        Buffer.Append(value);
        return this;
    }

    public TextBuilder Append(StringBuilder value)
    {
        if (value == null)
        {
            return this;
        }

        EnsureHasAdditionalCapacity(value.Length);

        Buffer.Append(value);
        return this;
    }

    public TextBuilder Append(TextBuilder otherTextBuilder)
    {
        if (otherTextBuilder == null)
        {
            return this;
        }

        EnsureHasAdditionalCapacity(otherTextBuilder.Length);

        Buffer.Append(otherTextBuilder.Buffer);
        return this;
    }

    public TextBuilder Append(TextBuilder otherTextBuilder, int sourceIndex, int length)
    {
        // Out-of-range requests append nothing rather than throwing. Otherwise the characters are
        // copied one at a time through the single-character Append.
        if (otherTextBuilder == null || sourceIndex + length > otherTextBuilder.Length)
        {
            return this;
        }

        EnsureHasAdditionalCapacity(length - sourceIndex);

        for (int ei = sourceIndex + length, i = sourceIndex; i < ei; ++i)
        {
            Append(otherTextBuilder[i]);
        }

        return this;
    }

    public TextBuilder Append(int value, int padDigitCount = 0)
    {
        if (value < 0)
        {
            Append('-');
            value = -value;
        }

        int numDigits = 0;
        int q = value;
        // The do-while counts at least one digit, so 0 produces "0".
        do
        {
            q /= 10;
            ++numDigits;
        }
        while (q > 0);

        // Reserves the digits as zeros, widened to padDigitCount, and the loop below overwrites
        // them from the end; for example, 7 with padDigitCount 3 gives "000" and then "007".
        Append('0', Math.Max(padDigitCount, numDigits));

        int pos = Buffer.Length;
        while (numDigits > 0)
        {
            --pos;
            Buffer[pos] = (char)((value % 10) + '0');
            value /= 10;
            --numDigits;
        }

        return this;
    }

    public TextBuilder Append(float value, int maxDecimalPlaces = 5)
    {
        // Values outside the int range use StringBuilder's own formatting, because the digit code
        // below works through int.
        if (value > (float)int.MaxValue || value < (float)int.MinValue)
        {
            Buffer.Append(value);
        }
        else
        {
            if (maxDecimalPlaces == 0)
            {
                Append((int)Math.Round(value), 0);
            }
            else
            {
                double dv = Math.Round((double)value, maxDecimalPlaces);
                int intPart = (int)dv;
                // A value such as -0.5 has an integer part of 0, which Append(int) would print
                // without a sign, so the minus is written here.
                if (intPart == 0 && dv < 0.0d)
                {
                    Append("-");
                }
                Append(intPart, 0);

                Append('.');

                // The fractional digits are scaled up to an integer: with 5 places, 3.25 leaves
                // 0.25, which becomes 25000 and is padded to five digits, giving "3.25000".
                double fraction = Math.Abs(dv - intPart);
                int padDigitCount = maxDecimalPlaces;
                while (maxDecimalPlaces > 0)
                {
                    fraction = fraction * 10.0d;
                    --maxDecimalPlaces;
                }

                Append((int)Math.Round(fraction), padDigitCount);

                // Trailing zeros and then a bare point are trimmed, so "3.25000" becomes "3.25"
                // and "2.00000" becomes "2". The point written above always stops the zero scan
                // before it reaches the integer digits.
                int pos = Buffer.Length;
                while (Buffer[pos - 1] == '0')
                {
                    --pos;
                }
                if (Buffer[pos - 1] == '.')
                {
                    --pos;
                }

                if (pos < Buffer.Length)
                {
                    Remove(pos, Buffer.Length - pos);
                }
            }
        }

        return this;
    }

    public TextBuilder Append(float value, int maxDecimalPlaces, int padToSize)
    {
        int oldLength = Length;
        Append(value, maxDecimalPlaces);
        // Spaces are inserted where this value began, to right-align it: "3.25" with padToSize 6
        // gets two leading spaces, and output that is already longer gets no padding.
        int extraPadCount = Math.Max(0, padToSize - (Length - oldLength));

        for (int i = 0; i < extraPadCount; ++i)
        {
            Insert(oldLength + i, ' ');
        }

        return this;
    }

    /// <summary>
    /// Dispatches on the runtime type to the typed overloads, and floats use 5 decimal places. Null
    /// and any type other than char, string, StringBuilder, TextBuilder, int or float append
    /// nothing.
    /// </summary>
    public TextBuilder Append(object value)
    {
        if (value != null)
        {
            if (value is char)
            {
                return Append((char)value);
            }

            string s = value as string;
            if (s != null)
            {
                return Append(s);
            }

            var sb = value as StringBuilder;
            if (sb != null)
            {
                return Append(sb);
            }

            var tb = value as TextBuilder;
            if (tb != null)
            {
                return Append(tb);
            }

            if (value is int)
            {
                return Append((int)value, 0);
            }

            if (value is float)
            {
                return Append((float)value, 5);
            }
        }

        return this;
    }

    public TextBuilder Append(object val0, object val1, object val2 = null, object val3 = null, object val4 = null, object val5 = null, object val6 = null, object val7 = null, object val8 = null)
    {
        Append(val0);
        // Appending stops at the first null after val0, so ("a", "b", null, "c") yields "ab". A
        // null val0 appends nothing but does not stop val1.
        if (val1 != null)
        {
            Append(val1);
            if (val2 != null)
            {
                Append(val2);
                if (val3 != null)
                {
                    Append(val3);
                    if (val4 != null)
                    {
                        Append(val4);
                        if (val5 != null)
                        {
                            Append(val5);
                            if (val6 != null)
                            {
                                Append(val6);
                                if (val7 != null)
                                {
                                    Append(val7);
                                    if (val8 != null)
                                    {
                                        Append(val8);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return this;
    }

    #endregion //Append


    public TextBuilder Clear()
    {
        // Keeps the current pooled buffer, unlike Dispose, so the builder can be refilled.
        Buffer.Length = 0;
        return this;
    }

    public TextBuilder Remove(int startIndex, int length)
    {
        Buffer.Remove(startIndex, length);
        return this;
    }

    #region Insert

    public TextBuilder Insert(int index, TextBuilder value)
    {
        if (index < 0 || index > Length)
        {
            throw new ArgumentOutOfRangeException("index is less than zero or greater than the length of this instance");
        }

        // Works like Insert(int, string): pad with spaces, shift the tail right starting from the
        // end, then copy value in.
        if (value != null)
        {
            EnsureHasAdditionalCapacity(value.Length);
            for (int i = 0; i < value.Length; ++i)
            {
                Buffer.Append(' ');
            }
            for (int i = Length - 1; i >= index + value.Length; --i)
            {
                Buffer[i] = Buffer[i - value.Length];
            }

            for (int i = 0; i < value.Length; ++i)
            {
                Buffer[index + i] = value[i];
            }
        }

        return this;
    }

    public TextBuilder Insert(int index, string value)
    {
        if (index < 0 || index > Length)
        {
            throw new ArgumentOutOfRangeException("index is less than zero or greater than the length of this instance");
        }

        if (value != null)
        {
            EnsureHasAdditionalCapacity(value.Length);
            // The buffer is lengthened by value.Length placeholder spaces, and the tail is shifted
            // right starting from the end so that no unread character is overwritten; then value
            // is copied in. Inserting "XY" at 1 in "abcd" passes through "abcbcd" to "aXYbcd".
            for (int i = 0; i < value.Length; ++i)
            {
                Buffer.Append(' ');
            }
            for (int i = Length - 1; i >= index + value.Length; --i)
            {
                Buffer[i] = Buffer[i - value.Length];
            }

            for (int i = 0; i < value.Length; ++i)
            {
                Buffer[index + i] = value[i];
            }
        }

        return this;
    }

    public TextBuilder Insert(int index, char value)
    {
        if (index < 0 || index > Length)
        {
            throw new ArgumentOutOfRangeException("index is less than zero or greater than the length of this instance");
        }

        EnsureHasAdditionalCapacity(1);
        Buffer.Append(value);
        // Shifts everything after index one place to the right, starting from the end, before
        // value is written at index.
        for (int i = Length - 1; i > index; --i)
        {
            Buffer[i] = Buffer[i - 1];
        }

        Buffer[index] = value;

        return this;
    }

    #endregion //Insert


    #region Replace

    public TextBuilder Replace(TextBuilder oldValue, TextBuilder newValue)
    {
        if (oldValue == null)
        {
            throw new ArgumentNullException("oldValue");
        }

        if (oldValue.Length == 0)
        {
            throw new ArgumentException("The length of oldValue is zero");
        }

        if (newValue == null)
        {
            newValue = TextBuilder.Get(); //Treat as empty
        }

        int lengthDifference = newValue.Length - oldValue.Length;
        int additionalLength = Math.Max(0, lengthDifference);

        int index = 0;
        do
        {
            // Searches from just after the previous replacement, so text written from newValue is
            // never searched again, even when it contains oldValue.
            index = IndexOf(oldValue, index);

            if (index != -1)
            {
                EnsureHasAdditionalCapacity(additionalLength);

                if (lengthDifference > 0)
                {
                    // A longer replacement first opens lengthDifference spaces at the match;
                    // capacity for them was ensured just above.
                    Buffer.Insert(index, " ", lengthDifference);
                }

                for (int i = 0; i < newValue.Length; ++i)
                {
                    Buffer[i + index] = newValue[i];
                }

                if (lengthDifference < 0)
                {
                    // A shorter replacement shifts the tail left over the leftover characters and
                    // then truncates: replacing "XX" with "Y" in "aXXb" goes "aYXb", "aYbb",
                    // "aYb".
                    for (int i = index + newValue.Length; i < Buffer.Length + lengthDifference; ++i)
                    {
                        Buffer[i] = Buffer[i - lengthDifference];
                    }
                    Buffer.Length = Buffer.Length + lengthDifference;
                }

                index += newValue.Length;
            }
        }
        while (index != -1);

        return this;
    }

    public TextBuilder Replace(string oldValue, TextBuilder newValue)
    {
        // Strings are wrapped in temporary pooled builders that the using blocks return. A null
        // oldValue becomes empty and makes the core overload throw ArgumentException.
        using (var oldValueHandle = TextBuilder.Get().Append(oldValue))
        {
            return Replace(oldValueHandle, newValue);
        }
    }

    public TextBuilder Replace(TextBuilder oldValue, string newValue)
    {
        using (var newValueHandle = TextBuilder.Get().Append(newValue))
        {
            return Replace(oldValue, newValueHandle);
        }
    }

    public TextBuilder Replace(string oldValue, string newValue)
    {
        using (var oldValueHandle = TextBuilder.Get().Append(oldValue))
        using (var newValueHandle = TextBuilder.Get().Append(newValue))
        {
            return Replace(oldValueHandle, newValueHandle);
        }
    }

    #endregion //Replace

    #region IndexOf

    public int IndexOf(TextBuilder value, int startIndex = 0)
    {
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }

        if (startIndex < 0 || startIndex > Length)
        {
            throw new ArgumentOutOfRangeException("startIndex");
        }

        if (value.Length == 0)
        {
            return startIndex;
        }

        // A brute-force scan that compares value at every start position up to the last one where
        // it still fits.
        for (int i = startIndex; i <= Buffer.Length - value.Length; ++i)
        {
            bool foundMatch = true;
            for (int j = 0; j < value.Length; ++j)
            {
                if (Buffer[i + j] != value[j])
                {
                    foundMatch = false;
                    break;
                }
            }
            if (foundMatch)
            {
                return i;
            }
        }

        return -1;
    }

    public int IndexOf(string value, int startIndex = 0)
    {
        using (var valueHandle = TextBuilder.Get().Append(value))
        {
            return IndexOf(valueHandle, startIndex);
        }
    }

    #endregion //IndexOf

    #region LastIndexOf

    public int LastIndexOf(TextBuilder value, int startIndex)
    {
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }

        // For an empty value, only a startIndex of -1 or 0 is accepted, and the result is the
        // smaller of startIndex and Length - 1.
        if (value.Length == 0)
        {
            if (startIndex < -1 || startIndex > 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
        }
        else
        {
            if (startIndex < 0 || startIndex > Buffer.Length)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
        }

        if (value.Length == 0)
        {
            return Math.Min(startIndex, Buffer.Length - 1);
        }

        // Scanning starts at the last position where a match can begin without passing startIndex
        // or the end, then moves backwards, so the first hit is the rightmost match.
        for (int i = Math.Min(startIndex, Buffer.Length - value.Length); i >= 0; --i)
        {
            bool foundMatch = true;
            for (int j = 0; j < value.Length; ++j)
            {
                if (Buffer[i + j] != value[j])
                {
                    foundMatch = false;
                    break;
                }
            }
            if (foundMatch)
            {
                return i;
            }
        }

        return -1;
    }

    public int LastIndexOf(TextBuilder value)
    {
        return LastIndexOf(value, Buffer.Length);
    }

    public int LastIndexOf(string value, int startIndex)
    {
        using (var valueHandle = TextBuilder.Get().Append(value))
        {
            return LastIndexOf(valueHandle, startIndex);
        }
    }

    public int LastIndexOf(string value)
    {
        return LastIndexOf(value, Buffer.Length);
    }

    #endregion //LastIndexOf

    #region Index Pair

    public bool IndicesOf(TextBuilder startElement, TextBuilder endElement, out int startIndex, out int endIndex)
    {
        // Finds the first start marker and the first end marker after it, then moves startIndex to
        // the last start marker before that end, giving the innermost pair. Both indices are where
        // the markers begin, so "[a[b]c]" with "[" and "]" gives 2 and 4.
        startIndex = IndexOf(startElement, startIndex: 0);
        endIndex = -1;
        if (startIndex == -1)
        {
            return false;
        }

        endIndex = IndexOf(endElement, startIndex + startElement.Length);
        if (endIndex == -1)
        {
            startIndex = -1;
            return false;
        }

        //Look for new start
        for (int nextStartIndex = IndexOf(startElement, startIndex + startElement.Length); nextStartIndex > startIndex && nextStartIndex < endIndex; nextStartIndex = IndexOf(startElement, startIndex + startElement.Length))
        {
            startIndex = nextStartIndex;
        }
        return startIndex != -1 && endIndex != -1;
    }

    public bool IndicesOf(string startElement, string endElement, out int startIndex, out int endIndex)
    {
        using (var startElementHandle = TextBuilder.Get().Append(startElement))
        using (var endElementHandle = TextBuilder.Get().Append(endElement))
        {
            return IndicesOf(startElementHandle, endElementHandle, out startIndex, out endIndex);
        }
    }

    #endregion //Index Pair

    #region Upper/Lower

    public TextBuilder ToUpper(int startIndex, int length)
    {
        // Empty ranges are rejected, so on an empty builder ToUpper() and UpperFirst() throw,
        // because startIndex 0 is not below a length of 0. ToLower follows the same range rules.
        if (startIndex < 0 || startIndex >= Buffer.Length)
        {
            throw new ArgumentOutOfRangeException("startIndex");
        }

        if (length < 1 || startIndex + length > Buffer.Length)
        {
            throw new ArgumentOutOfRangeException("length");
        }

        for (int i = startIndex; i < startIndex + length; ++i)
        {
            Buffer[i] = Char.ToUpperInvariant(Buffer[i]);
        }
        return this;
    }

    public TextBuilder ToUpper()
    {
        return ToUpper(0, Buffer.Length);
    }

    public TextBuilder UpperFirst()
    {
        return ToUpper(0, 1);
    }

    public TextBuilder ToLower(int startIndex, int length)
    {
        if (startIndex < 0 || startIndex >= Buffer.Length)
        {
            throw new ArgumentOutOfRangeException("startIndex");
        }

        if (length < 1 || startIndex + length > Buffer.Length)
        {
            throw new ArgumentOutOfRangeException("length");
        }

        for (int i = startIndex; i < startIndex + length; ++i)
        {
            Buffer[i] = Char.ToLowerInvariant(Buffer[i]);
        }
        return this;
    }

    public TextBuilder ToLower()
    {
        return ToLower(0, Buffer.Length);
    }

    public TextBuilder LowerFirst()
    {
        return ToLower(0, 1);
    }

    #endregion //Upper/Lower

    #region EnsureCapacity
    private void EnsureHasAdditionalCapacity(int additionalLength)
    {
        int minimumCapacity = Buffer.Length + additionalLength;
        if (minimumCapacity > Buffer.Capacity)
        {
            if (minimumCapacity > MaxCapacity)
            {
                throw new ArgumentOutOfRangeException("Enlarging the value of this instance would exceed " + MaxCapacity.ToString() + " characters");
            }

            // Takes a pooled buffer sized for the total, copies the characters across one by one
            // and releases the old buffer to its tier. For example, 30 characters in a 32-capacity
            // buffer plus 5 more asks for 35.
            StringBuilder newSb = GetStringBuilder(minimumCapacity);

            for (int i = 0; i < Buffer.Length; ++i)
            {
                newSb.Append(Buffer[i]);
            }
            Release(Buffer);
            Buffer = newSb;
        }
    }
    #endregion //EnsureCapacity
}}
