namespace caltevia.Common.Core
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// <see cref="TriState&lt;T&gt;"/> implicit to <see cref="TriState&lt;T&gt;.Value" /> conversion
    /// </summary>
    public class TryStateConversionNoValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TryStateConversionNoValue"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TryStateConversionNoValue()
        {
        }
    }
}
