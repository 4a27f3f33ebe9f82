// sBramero.cs names these namespaces in its using lines; nothing in this program is in them.
namespace com.bramero.alert { }
namespace com.bramero.player { }
