// The plug-in's resource reader, which Checkout.cs calls for its string and number tables. Their encoding is the
// plug-in's own and hidden, so this reader decodes nothing: it hands back the stream it is given.
internal static class ak
{
    internal static System.IO.Stream? kx(System.IO.Stream? stream) => stream;
}
