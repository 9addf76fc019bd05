/*
 * Holds two fixed base64-encoded public-key strings as compile-time constants for the verification
 * code in this assembly; nothing here parses or checks them, so any decoding happens wherever they
 * are read.
 */
namespace SultansGameAccessibility.Verification
{
    /// <summary>
    /// Static, so it cannot be instantiated, and internal, so its constants are visible only inside
    /// this assembly.
    /// </summary>
    internal static class VerificationPublicKeys
    {
        /// <summary>
        /// Because this is const, the compiler copies the value into each place that reads it, so a
        /// change takes effect only after that code is rebuilt.
        /// </summary>
        internal const string RequestSubjectPublicKeyInfo =
            "MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEArJdlITTQBn2Jf8WPpMC8REz1oa0HXq7fNiphGxIUr7yU9dJ3A2yV3pH2fzgdHWcHWvpR7+3lSmV49NynOTI01vJhtF6O3XAYGZPnj4SNkPDZO6BB/nFKZ7yNadKdmtG6GcWYQeOGSeIzMpL6HvJkG9J5iwv0HCP8nxhSSpuFQJWtINXIZOGvG80w39cjKY+YTcjFl3Ck4V+MGUQz2q+vx9KkQAEUDRYdG6gCRiQoTLnKUeicsAWzeH7ZFHBnl8RrZZT+TYBZfNhF5by1Yi0fLo2OnZfL0zxo6Jb/Ook/RxJSdAIrLDaHbKm6UQ6Dz5UsNOBbX1hOspikSyceknSI9jV9pkJhToD/+gp+CztsuaoQ06XXGk4l+l5k83S/uJ3EjNZknUBi76JofT6UHbpbLBJdNqsoMgD7fZT72lSOdb4MJ9ej6nNyqwoo1zXIlfCI7TV+4J8c9VjFlTMm344fSthF/Gg6ldF+scIPAtvMzj3w6cAp+Ntk9MpM81xedVgxAgMBAAE=";

        /// <summary>
        /// Kept separate from the request value, so either key can be replaced without touching the
        /// other.
        /// </summary>
        internal const string SigningSubjectPublicKeyInfo =
            "MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEA4DYOyaMe2BXUQW6A5YCbWJ8ySq7rYNqNX+CN6XyNPmz5oKLX0+xddd7wtrqs9OFBp3x2+NwKrcX6KYLNgtcnViOZO8BEPv09jC4ZELh4AOE3SC7nwQCovd4jnfQmTbag9aRfGHHKNghw2zgOzdb+cK0jM6oyD6gWge4/7wVu18baCup9KoLDlcB2tlCoCet//k86Hxc+UeLmidmMo79x/Cdgh3htpE8u13fqJO9xjXY7NNbuqv2ypORj8Kho9TL3c+KjO05i6zAOw2AHBB01ry6lBLO7wNussLPzTHT+opEHmn7RH1UbwA/TaWcFsejoglKL4i9u3cyGKNL3dzHtbKK7RHxmInqYM0gDGROpe38KOha1QUHwNJrfsGKLswFrEzHyrh2lQigVop2NjKOn5t+kapdbugg5Do/ntrewxGXB6sM8q7KrDKrlgJ6leiI2wo+s7kZIrjV9YriPYhr4vUUUfOKdyjS42ECzFyW73C7DyidSyw8jrUW0zjtNX85RAgMBAAE=";
    }
}
