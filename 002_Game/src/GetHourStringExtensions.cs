/*
 * Appends the Russian word for hours in the plural form the number needs.
 */
namespace Game
{
    public static class GetHourStringExtensions
    {
        public static string GetHourString(int number)
        {
            int n100 = System.Math.Abs(number) % 100;
            int n1 = n100 % 10;
            // Values ending in 11 to 19 override the last digit, so 112 yields часов, not часа.
            if (n100 > 10 && n100 < 20) return $"{number} часов";
            if (n1 > 1 && n1 < 5) return $"{number} часа";
            if (n1 == 1) return $"{number} час";
            return $"{number} часов";
        }
    }
}
