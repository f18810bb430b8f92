/*
 * Names a value that is either null, of unknown value, or boxed.
 */
using caltevia.Common.Core;

namespace Abstractions
{
    internal interface ITriStateValue
    {
        TriStateState State { get; }

        object BoxedValue { get; }
    }
}
