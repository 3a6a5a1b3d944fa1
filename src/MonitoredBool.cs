/// <summary>
/// A bool that tells whether the last assignment to Value changed it, and whether it changed it to
/// true.
/// </summary>
public class MonitoredBool {
	private bool val;
	private bool changed;
	
	public MonitoredBool(bool v) {
		val = v;
	}
	
	public bool Value {
		get {
			return val;
		}
		set {
			changed = value != val;
			val = value;
		}
	}
	
	public bool Changed {
		get {
			return changed;
		}
	}
	
	public bool Changedtotrue {
		get {
			return changed && val;
		}
	}
}
