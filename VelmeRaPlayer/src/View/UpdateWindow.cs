/*
 * A window that takes any object as its DataContext. Through a dynamic view of that object, it
 * sets the object's CloseAction to close this window unless a CloseAction is already set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VelmeRaPlayer.View
{
    public partial class UpdateWindow : Window
    {
        public UpdateWindow(object context)
        {
            InitializeComponent();

            this.DataContext = context;

            if (vm.CloseAction == null) vm.CloseAction = (Action)(() => { this.Close(); });
        }

        private dynamic vm => this.DataContext;
    }
}
