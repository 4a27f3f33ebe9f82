// Namespaces that files of the player name in using lines only; nothing of theirs is used.
namespace com.bramero.check.util { }
namespace com.bramero.xmlparser { }
namespace com.bramero.player { }
namespace com.bramero.util.brdg { }
namespace com.bramero.utils { }
namespace com.bramero.utils.log { }
