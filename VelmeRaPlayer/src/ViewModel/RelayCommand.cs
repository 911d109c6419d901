/*
 * Adapts delegates to ICommand for WPF bindings. Execute forwards to the stored action, and
 * CanExecute forwards to the optional predicate, counting a missing predicate as always
 * executable. CanExecuteChanged subscriptions go to CommandManager.RequerySuggested, so WPF
 * re-queries availability on its own input events and the command never raises the event itself.
 */
using System;
using System.Windows.Input;

namespace VelmeRaPlayer.ViewModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// <see cref="RelayCommand"/>の新しいインスタンスを初期化します。
        /// <see cref="RelayCommand"/>はいかなるときも実行可能です。
        /// </summary>
        /// <param name="execute">実行するアクション。</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null) { }

        /// <summary>
        /// <see cref="RelayCommand"/>の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="execute">実行するアクション。</param>
        /// <param name="canExecute">コマンドが実行可能であるかどうか。</param>
        public RelayCommand(Action<object> execute,
            Predicate<object> canExecute)
        {
            // A missing action is rejected at construction, so Execute can call it without a
            // check.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// このコマンドが現在のオブジェクトの状態で実行可能であるかどうかを決定するメソッドを定義します。
        /// </summary>
        /// <param name="parameter">このコマンドにより使用されるデータ。このコマンドがデータ型を渡す必要がない場合は、このオブジェクトを null に設定できます。</param>
        /// <returns>このコマンドが実行可能である場合は true。それ以外の場合は、false。</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always available, whatever the parameter.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // RequerySuggested holds its handlers weakly, so a subscriber must keep its own
            // reference to the handler or it may be collected.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// このコマンドが呼び出されたときに呼び出されるメソッドを定義します。
        /// </summary>
        /// <param name="parameter">このコマンドにより使用されるデータ。このコマンドがデータ型を渡す必要がない場合は、このオブジェクトを null に設定できます。</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
