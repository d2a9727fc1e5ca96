/*
 * Value type that pairs an integer action-point amount with a float money amount, along with
 * preset tiers, arithmetic, display and payment against a character. Costs combine by addition or
 * scaling. CanPay tests a character's action points and wealth, Pay deducts both parts, and Refund
 * adds them back. AppendTo renders the amounts with their icons, and only AP and Money are marked
 * persistable.
 */
using System;
using System.Reflection;

using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Actions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal struct Cost : IPersistableTextAppendable
    {
        /// <summary>
        /// The default struct value has zero AP and zero money, so IsFree is true.
        /// </summary>
        public static readonly Cost Free = new Cost();

        /// <summary>
        /// Each preset sets only one component and leaves the other at zero.
        /// </summary>
        public static readonly Cost AP_Trivial = new Cost(1, 0);
        public static readonly Cost AP_Small = new Cost(2, 0);
        public static readonly Cost AP_Medium = new Cost(5, 0);
        public static readonly Cost AP_Large = new Cost(8, 0);

        public static readonly Cost Money_Trivial = new Cost(0, 15);
        public static readonly Cost Money_Small = new Cost(0, 30);
        public static readonly Cost Money_Medium = new Cost(0, 60);
        public static readonly Cost Money_Large = new Cost(0, 120);

        public static readonly Cost Money_Exorbitant = new Cost(0, 240);

        /// <summary>
        /// Shared icon elements that AppendTo places after each amount.
        /// </summary>
        public static readonly SimpleImageRef APIcon = 
            new SimpleImageRef("icon_ap", ColorLibrary.Cyan);
        public static readonly SimpleTextElement APIconElement =
            new SimpleTextElement("AP", APIcon);

        public static readonly SimpleImageRef MoneyIcon =
            new SimpleImageRef("icon_money", ColorLibrary.RankLeader);
        public static readonly SimpleTextElement MoneyIconElement =
            new SimpleTextElement("Credits", MoneyIcon);
             
        /// <summary>
        /// Adds the parts component-wise with no clamping, so negative parts carry through.
        /// </summary>
        public static Cost operator+(Cost cost1, Cost cost2)
        {
            return new Cost(cost1.AP + cost2.AP, cost1.Money + cost2.Money);
        }

        /// <summary>
        /// Scales both parts by an integer; for example, AP_Medium times 2 gives 10 AP and 0 money.
        /// </summary>
        public static Cost operator*(Cost cost, int multiplier)
        {
            return new Cost(cost.AP * multiplier, cost.Money * multiplier);
        }

        /// <summary>
        /// AP is rounded with Math.Round's default midpoint-to-even rule, so 5 AP times 0.5 gives
        /// 2. Money keeps the exact float, so 60 times 0.5 gives 30.
        /// </summary>
        public static Cost operator*(Cost cost, float multiplier)
        {
            return new Cost((int) Math.Round(cost.AP * multiplier), cost.Money * multiplier);
        }

        [PersistableProperty]
        public int AP { get; private set; }
        [PersistableProperty]
        public float Money { get; private set; }

        /// <summary>
        /// Money is compared to zero exactly, so a cost of 0.01 money is not free, although
        /// AppendTo shows it as 0.
        /// </summary>
        public bool IsFree { get { return this.AP == 0 && this.Money == 0; } }

        /// <summary>
        /// The this() call lets the auto-properties be assigned inside the struct constructor.
        /// </summary>
        public Cost(int ap, float money) : this()
        {
            this.AP = ap;
            this.Money = money;
        }

        /// <summary>
        /// Writes nonzero AP and any money of at least 0.05, each followed by its icon. When both
        /// are left out, it writes a lone 0.
        /// </summary>
        public void AppendTo(LazyText text, TextContext context)
        {
            if (this.AP != 0)
            {
                text.Append(this.AP);
                text.Append(APIconElement);
            }

            // Money below 0.05, including negative amounts, is not shown.
            if (this.Money >= 0.05f)
            {
                int intMoney = (int) Math.Round(Money);

                // One decimal is shown only when the amount rounds to below 100 and its fraction
                // is at least 0.05. For example, 12.34 shows as 12.3, 12.02 as 12, and 150.4 as
                // 150.
                if (intMoney < 100 && Math.Abs(Money - intMoney) >= 0.05f)
                    text.Append(Money, 1);
                else
                    text.Append(intMoney);
                text.Append(MoneyIconElement);
            }

            // Both parts were left out, so this cost still produces a visible 0.
            if (AP == 0 && Money < 0.05f)
                text.Append(0);
        }

        /// <summary>
        /// A zero component skips its check, so Free passes without reading the character. Each
        /// nonzero part must be covered by the character's current action points or economy wealth.
        /// </summary>
        public bool CanPay(Character character)
        {
            return (this.AP == 0 || character.ActionPoints >= this.AP) &&
                   (Money == 0 || character.Get<CharacterEconomy>().Wealth >= Money);
        }

        /// <summary>
        /// Deducts each nonzero part without testing affordability; CanPay is the separate test.
        /// </summary>
        public void Pay(Character character)
        {
            if (this.AP != 0)
                character.SetActionPoints(character.ActionPoints - this.AP);

            if (Money != 0)
                character.Get<CharacterEconomy>().AddWealth(-1f * Money);
        }

        /// <summary>
        /// Mirrors Pay with the signs reversed, adding back each nonzero part.
        /// </summary>
        public void Refund(Character character)
        {
            if (this.AP != 0)
                character.SetActionPoints(character.ActionPoints + this.AP);

            if (Money != 0)
                character.Get<CharacterEconomy>().AddWealth(Money);
        }
    }
}
