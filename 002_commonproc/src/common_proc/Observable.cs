/*
 * Base class that raises PropertyChanged for bindings, given either a property name or a lambda
 * that reads the property. The lambda overload pulls the property name out of the expression tree
 * and passes it to the string overload.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace common_proc
{
    /// <summary>
    /// プロパティ通知機能ある基底クラス
    /// varで初期化変数宣言をしている場合は直接設定してもバインディング側へは通知されますが、手動で記述する場合は注意です。
    /// var hoge = new Observable {.... = ....}
    /// var hoge = new Observable {.... = new sting {....}}
    /// このように単なる変数扱いとなり、通知されません。先にPropertyのgetsetを記述してください
    /// 
    /// 例）
    /// class Hoge : HogeContext
    /// {
    ///   public int age { get; set; }
    /// }
    /// 
    /// 使用方法①
    /// VMDealjavascript.Instance.hogeViewSource.agea = 999;
    /// 
    /// </summary>
    public class Observable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region core method

        /// <summary>
        /// プロパティが変更された時に呼ばれる
        /// </summary>
        /// <param name="property">変更されたプロパティ名</param>
        protected void RaisePropertyChanged(String property)
        {
            // Copying the event to a local keeps the null check and the call on the same delegate,
            // even if the last subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
        /// <summary>
        /// 変更されたプロパティ名をラムダ式より解析して渡してくれます。
        /// </summary>
        /// <param name="expression">ラムダ式</param>
        protected void RaisePropertyChanged(Expression<Func<Object>> expression)
        {
            var lambda = expression as LambdaExpression;
            MemberExpression member = null;
            // For value-type properties such as an int, the body is boxed to Object, so the member
            // access is wrapped in a Convert node.
            if (lambda.Body is UnaryExpression) {
                var unary = lambda.Body as UnaryExpression;
                if (unary != null)
                    member = unary.Operand as MemberExpression;
            } else {
                member = lambda.Body as MemberExpression;
            }
            // Bodies that are not a plain member access, such as method calls, raise nothing.
            if (member != null) {
                // Fields give a FieldInfo rather than a PropertyInfo, so they raise nothing
                // either.
                var pi = member.Member as PropertyInfo;
                if (pi != null)
                    RaisePropertyChanged(property: pi.Name);
            }
        }

        #endregion core method
    }
}
