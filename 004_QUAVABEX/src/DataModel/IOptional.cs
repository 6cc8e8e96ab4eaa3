/*
 * Describes an optional value of T that reports whether it holds a value and compares with other
 * optionals.
 */
using System;

namespace QUAVABEX.DataModel {

    public interface IOptional <T> : IEquatable <IOptional <T>> {
        Boolean HasValue { get; }
        T Value { get; }
    }
}
