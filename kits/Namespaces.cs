// Namespaces that src/ imports without taking a type from them.
namespace TELTATRO.AppKit { }
namespace TELTATRO.CommonInterfacesKit.Brain.ConditionsManager { }
namespace TELTATRO.XmlConditionsApi { }
namespace TELTATRO.XmlTextKit.Tables.Xml { }
namespace TELTATRO.Win32 { }
