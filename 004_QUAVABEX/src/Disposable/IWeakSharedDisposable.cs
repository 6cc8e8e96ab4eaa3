using System;

namespace QUAVABEX.Disposable {

    public interface IWeakSharedDisposable <T> : IDisposable where T : IDisposable {

        /// <summary>
        ///     Hiermit erzeugt man eine neue Instanz. Nach der Verwehndung dieser muss Dispose auf den ergebnis wert aufgerufen werden.
        ///     Vor dem Erstellen sollte immer <see cref="ISharedIDisposable{T}.IsStillValid" /> gecheckt werden.
        /// </summary>
        /// <returns>Die neue Instanz einer Klasse. Der Rückgabewert ist immernoch ein weak.</returns>
        /// <exception cref="InvalidOperationException">Der Wert ist nicht mehr gültig</exception>
        ISharedIDisposable <T> Pin ();

        /// <summary>
        ///     Hiermit erzeugt man eine neue Instanz. Nach der Verwehndung dieser muss Dispose auf den ergebnis wert aufgerufen werden.
        ///     Kann null sein, wenn der Wert nicht läger gültig ist.
        /// </summary>
        /// <returns>Die neue Instanz einer Klasse, wenn der Wert noch gültig ist. Sonst null</returns>
        ISharedIDisposable <T> TryPin ();
    }
}
