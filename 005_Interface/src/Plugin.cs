using System;
using System.Collections;
using System.Collections.Generic;



namespace Interface
{
    /// <summary>
    /// Marks a module class with its category; only classes may carry it, and the category is fixed
    /// once given to the constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        private PluginType _Type;

        public PluginAttribute(PluginType T)
        {
            _Type = T;
        }

        public PluginType Type { 
            get { return _Type; } 
        }

    }





    
    

    
    public class Proverka
    {

        /// <summary>
        /// The list is created once and never replaced, so callers build the check tree by adding
        /// to Children rather than assigning a new list.
        /// </summary>
        private readonly List<Proverka> _children = new List<Proverka>();
        /// <summary>Свойство, возвращающее список проверок</summary>
        public IList<Proverka> Children { get { return _children; } }
        
        /// <summary>Имя проверки</summary>
        public string Name { get; set; }

        
    }






    /// <summary>
    /// Every extension module implements this contract so the application can place it in the
    /// hierarchy and run it.
    /// </summary>
    public interface IPlugin
    {
        
        int GetParent();      /// - возвращает количество директорий выше в таблице ;
        int GetChildren();    /// - возвращает количество директорий ниже в таблице ; 
        int GetCommand();     /// - возвращает код исполнения dll файла
        string GetNameDLL();  /// - возвращает имя DLL 
        string GetFullNameDLL();              /// - возвращает имя DLL 
        string GetNameHLP();             /// - возвращает имя HLP файла
        string GetNameHTML();             /// - возвращает имя HTML файла
        string GetNameXML();
        string GetName();
        string[] GetNamesProverki();
        
        /// <summary>
        /// Returns object, so callers must cast the check tree themselves.
        /// </summary>
        object GetTree();
    }

    public enum PluginType
    {
        Math,
        Storage,
        SpecialProgramm,
        Unknown,
    }
}
