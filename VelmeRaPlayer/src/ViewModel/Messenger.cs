/*
 * Routes typed messages from a view model to callbacks that views register. Register stores three
 * things in one shared list: the message type, the recipient element's DataContext and the
 * callback. Send runs every stored callback whose DataContext is the given sender and whose type
 * matches exactly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace VelmeRaPlayer.ViewModel
{
    public class Messenger
    {
        private static Messenger _instance = new Messenger();
        public static Messenger Default { get { return _instance; } }

        private List<ActionInfo> actionInfos = new List<ActionInfo>();
        private class ActionInfo
        {
            public Type Type { get; set; }
            public INotifyPropertyChanged sender { get; set; }
            public Delegate action { get; set; }
        }

        public void Register<TMessage>(FrameworkElement recipient, Action<TMessage> action)
        {
            // The DataContext is read once here, so if the element's DataContext changes later,
            // the callback still answers only to the old one.
            actionInfos.Add(new ActionInfo()
            {
                Type = typeof(TMessage),
                sender = recipient.DataContext as INotifyPropertyChanged,
                action = action
            });
        }

        public void Send<TMessage>(INotifyPropertyChanged sender, TMessage message)
        {
            // The sender is compared by reference and the type exactly, so a message sent as a
            // derived type does not reach Action<Base> registrations.
            var actions = from o in actionInfos
                          where (o.sender == sender && o.Type == typeof(TMessage))
                          select o.action as Action<TMessage>;
            for (int i = 0; i < actions.Count(); i++)
            {
                // Sendアクションの実行.
                actions.ElementAt(i).Invoke(message);
            }
        }

    }
}
