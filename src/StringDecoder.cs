// The module hides some of its own strings behind Decode; by the project's rules they are not
// decoded: Decode hands back the text it is given.
internal static class StringDecoder
{
    public static string Decode(string text, int key)
    {
        return text;
    }
}
