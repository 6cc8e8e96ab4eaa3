using System;

namespace QUAVABEX.DataModel {

    /// <summary>
    ///     IEqualityKey auf Referenz sollte äquivalent zu IEquatable&lt;Self&gt; + Referenz sein.
    /// </summary>
    public interface IEqualityKey {
        Boolean EqualsKey (Object obj);
    }
}
