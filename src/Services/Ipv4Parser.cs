using System.Globalization;
using System.Numerics;

namespace Netkiton.Services;

/// <summary>
/// IPv4 parsing shared by the network config validation and the subnet calculator: addresses are
/// four dotted decimal octets, masks are dotted with contiguous ones or a prefix ("24" or "/24").
/// </summary>
public static class Ipv4Parser
{
    public static bool TryParseAddress(string? text, out uint address)
    {
        address = 0;
        var parts = (text ?? string.Empty).Trim().Split('.');
        if (parts.Length != 4)
        {
            return false;
        }

        foreach (var part in parts)
        {
            if (part.Length > 3 || !byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var octet))
            {
                return false;
            }

            address = (address << 8) | octet;
        }

        return true;
    }

    public static bool TryParseMask(string? text, out int prefixLength)
    {
        prefixLength = 0;
        var trimmed = (text ?? string.Empty).Trim();
        if (!trimmed.Contains('.'))
        {
            var digits = trimmed.StartsWith('/') ? trimmed[1..] : trimmed;
            return digits.Length <= 2
                && int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out prefixLength)
                && prefixLength <= 32;
        }

        if (!TryParseAddress(trimmed, out var mask))
        {
            return false;
        }

        // Only contiguous ones from the top bit form a mask, so the bit count must rebuild it.
        prefixLength = BitOperations.PopCount(mask);
        return mask == PrefixToMask(prefixLength);
    }

    public static uint PrefixToMask(int prefixLength)
    {
        return prefixLength == 0 ? 0 : uint.MaxValue << (32 - prefixLength);
    }

    public static string Format(uint address)
    {
        return $"{address >> 24}.{(address >> 16) & 255}.{(address >> 8) & 255}.{address & 255}";
    }
}
