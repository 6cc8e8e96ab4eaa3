/*
 * Prism confirmation notification that carries a list of article inquiry view models.
 */
using System.Collections.Generic;
using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class ArtikelNachfrageNotification : Confirmation
    {
        public List<ArtikelNachfrageVM> nachfrageVM;
    }
}
