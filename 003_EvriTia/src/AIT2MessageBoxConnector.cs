/*
 * Routes message-box requests through replaceable delegates. Each Show method forwards its
 * arguments to the matching delegate property and returns that delegate's MessageBoxResult. When
 * no delegate has been assigned, nothing is displayed and a fallback is returned instead. Handlers
 * therefore have to be assigned before any message can appear. AppTitle is static, so every
 * instance shares it, but nothing in this class reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriTia
{
    public class AIT2MessageBoxConnector
    {
        public static string AppTitle { get; set; }
        public dlgShowErrorSimple _dlgShowErrorSimple { get; set; }
        public MessageBoxResult ShowError(string text)
        {
            // With no handler set, Cancel is returned, so a caller cannot tell a missing handler
            // from a user who cancelled.
            if (_dlgShowErrorSimple == null) return MessageBoxResult.Cancel;
            return _dlgShowErrorSimple(text);
        }
        public dlgShowError _dlgShowError { get; set; }
        public MessageBoxResult ShowError(string text, string header)
        {
            if (_dlgShowError == null) return MessageBoxResult.Cancel;
            return _dlgShowError(text, header);
        }
        public dlgShowErrorEx _dlgShowErrorEx { get; set; }
        public MessageBoxResult ShowError(Exception ex, string text)
        {
            if (_dlgShowErrorEx == null) return MessageBoxResult.Cancel;
            return _dlgShowErrorEx(ex, text);
        }
        public dlgShowWarning _dlgShowWarning { get; set; }
        public MessageBoxResult ShowWarning(string text, MessageBoxButton mb, MessageBoxImage mi)
        {
            if (_dlgShowWarning == null) return MessageBoxResult.Cancel;
            return _dlgShowWarning(text, mb, mi);
        }

        public dlgShowInfo _dlgShowInfo { get; set; }
        public MessageBoxResult ShowInfo(string text, MessageBoxButton mb = MessageBoxButton.OK, MessageBoxImage mi = MessageBoxImage.Information)
        {
            if (_dlgShowInfo == null) return MessageBoxResult.Cancel;
            return _dlgShowInfo(text, mb, mi);
        }
        public dlgShowCustom _dlgShowCustom { get; set; }
        public MessageBoxResult ShowCustomButtons(string text,string text1, string text2, MessageBoxButton mb, MessageBoxImage mi, MessageBoxResult mr)
        {
            // Unlike the other Show methods, a missing handler returns the caller-supplied mr,
            // which acts as the default answer.
            if (_dlgShowCustom == null) return mr;
            return _dlgShowCustom(text,text1,text2,mb, mi, mr);
        }
        public delegate MessageBoxResult dlgShowCustom(string text, string text1, string text2, MessageBoxButton mb, MessageBoxImage mi, MessageBoxResult mr);
        public delegate MessageBoxResult dlgShowErrorSimple(string text);
        public delegate MessageBoxResult dlgShowWarning(string text, MessageBoxButton mb, MessageBoxImage mi);
        public delegate MessageBoxResult dlgShowError(string text, string header);
        public delegate MessageBoxResult dlgShowErrorEx(Exception ex, string text);
        public delegate MessageBoxResult dlgShowInfo(string text, MessageBoxButton mb, MessageBoxImage mi);
    }
}
