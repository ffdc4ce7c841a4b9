using System.Globalization;

namespace Lanvabex
{
    /// <summary>
    /// An amount of gold. ToString writes whole units in the invariant culture, and the explicit
    /// conversion from string reads it back.
    /// </summary>
    public class Money
    {
        public double amount;

        public Money()
        {
        }

        public Money(double amount)
        {
            this.amount = amount;
        }

        public static explicit operator Money(string text) => new Money(double.Parse(text, CultureInfo.InvariantCulture));

        public static Money operator -(Money a, Money b) => new Money(a.amount - b.amount);

        public static bool operator >=(Money a, Money b) => a.amount >= b.amount;

        public static bool operator <=(Money a, Money b) => a.amount <= b.amount;

        public override string ToString() => amount.ToString("F0", CultureInfo.InvariantCulture);
    }
}
