namespace com.bramero.watcher{public delegate void DelegateSingleThreadedMessage (string message);}
