using System.Text.RegularExpressions;

namespace VALNOTEC
{
  public static class RegexHelper
  {
    public static bool PhoneRegex(string userPhone)
    {
      // Accepts only 11 characters: a 1, a digit 3–9, then nine digits. Null throws.
      if (userPhone.Length != 11)
        return false;
      return Regex.IsMatch(userPhone, "^[1]+[3-9]+\\d{9}");
    }
  }
}
