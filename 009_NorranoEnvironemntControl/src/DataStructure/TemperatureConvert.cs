using System;

namespace Norrano.EnvironemntControl.DataStructure
{
    /// <summary>
    /// Temperature converter, convert Celsius degrees temperature to Fahrenheit, or Fahrenheit to Celsius degrees temperature
    /// </summary>
    public static class TemperatureConvert
    {
        /// <summary>
        /// Value of celsius degrees
        /// </summary>
        public static string CelsiusUnit
        {
            // This is one Unicode character for the Celsius sign. A two-character degree sign
            // followed by a letter is a different string.
            get { return ((char)0x2103).ToString(); }
        }

        /// <summary>
        /// Value of fahrenheit degrees
        /// </summary>
        public static string FahrenheitUnit
        {
            get { return ((char)0x2109).ToString(); }
        }

        /// <summary>
        /// Determines if the temperature unit is degree celsius
        /// </summary>
        /// <param name="temperatureUnit">current temperature unit need to check</param>
        /// <returns>If the temperature unit is degree celsius, returns true, otherwise false</returns>
        public static bool IsCelsiusUnit(string temperatureUnit)
        {
            // This is a case-sensitive, culture-aware comparison against the single-character
            // sign. Null or any other spelling returns false.
            return String.Compare(temperatureUnit, CelsiusUnit) == 0;
        }

        /// <summary>
        /// Convert celsius temperature to fahrenheit temperature
        /// </summary>
        /// <param name="celsius">celsius temperature</param>
        /// <returns>fahrenheit temperature</returns>
        public static double ToFahrenheit(double celsius)
        {
            double value = 0.0d;

            double convertValue = 0.0d;

            // Example: 36.6 × 1.8 + 32 = 97.88.
            value = celsius * (double)(1.8) + (double)32;
            // The result is rounded to two decimals with halves away from zero, so converting back
            // and forth can drift in the last digit.
            convertValue = Math.Round(value, 2, MidpointRounding.AwayFromZero);

            return convertValue;
        }

        /// <summary>
        /// Convert fahrenheit temperature to celsius temperature
        /// </summary>
        /// <param name="fahrenheit">fahrenheit temperature</param>
        /// <returns>celsius temperature</returns>
        public static double ToCelsius(double fahrenheit)
        {
            double value = 0.0d;

            double convertValue = 0.0d;

            // The factor is 5/9. Example: (100 − 32) × 5/9 = 37.777…, which rounds to 37.78.
            // Converting back gives 100.004, which rounds to 100.0.
            value = (double)(0.5555555555555556) * (fahrenheit - 32);
            convertValue = Math.Round(value, 2, MidpointRounding.AwayFromZero);

            return convertValue;
        }
    }
}
