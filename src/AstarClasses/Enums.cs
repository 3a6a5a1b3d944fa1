namespace AstarClasses {
	/** Sort order for a NodeRun */
	public enum UpDown {
		Up,
		Down
	}
	
	/** Shortcuts for raycasts can linked to inputs */
	public enum LinkType {
		Link,
		NodeDisabler,
		NodeEnabler,
		Disabler
	}
	
	/** How many interconnections are created for meshes.
	 * You may choose to use None for characters which are incapable of moving between two nodes at once. \n
	 * \n
	 * E.g. You generate a mesh using the Height field with a low cut-off height and you then
	 * smooth the mesh a couple of times, there's a chance that holes will appear, in which case the
	 * pathfinder might think it's possible to pass through a hole in the mesh. Such errors are mitigated
	 * by using Simplify, which removes unnecessary nodes.
	 */
	public enum Simplify {
		/** No simplification.*/
		None,
		/** Recommended. Simplifies meshes to good value */
		Simple,
		/** May remove too much if used excessively. Can be good for providing effective simplification of navmeshes */
		Full
	}
	
	/** How the matrix placement for the HG fromulae is done.
	 * The way the H and G costs are weighted against each other has a great impact
	 * on the pathfinding.
	 */
	public enum Formula {
		/// <summary>
		/// Which costs are weighed: H and G together, H only, or G only.
		/// </summary>
		HG,
		H,
		G
	}
	
	/** Types of debug to display.
	 * \note Deprecated in 3.0 version
	 * \see Debug Modes in AstarPath Inspector
	 */
	public enum DebugMode {
		Areas,
		Angles,
		H,
		G,
		F
	}
	
	
	/* Inspector Enums */
	
	/** How the GridGraph will generate and shape it's graph. */
	public enum GridGenerator {
		Grid,
		Texture,
		Mesh,
		Bounds,
		List,
		Procedural,
	}
	
	/** How a GridGraph will connect it's nodes.
	 * Some connection types can not be combined. */
	public enum IsNeighbour {
		/// <summary>
		/// Grid nodes connect to eight neighbours including diagonals, or to four.
		/// </summary>
		Eight,
		Four
	}
	
	/** Where to place a node on a mesh.
	 * 
	 * Either on the edge of the triangle.\n
	 * Or the in the center.\n
	 */
	public enum MeshNodePosition {
		Edge,
		Center
	}
	
	/** Where to get the base node height from in grid graphs
	 * Flat - just a height value with no special settings
	 * Terrain - from a Terrain object, use the sampleStep property to change the amount of samples
	 * Raycast - use raycast to get the height
	 */
	public enum Height {
		Flat,
		Terrain,
		Raycast
	}
	
	/** Physics based checks */
	public enum PhysicsType {
		/// <summary>
		/// Shape of the physics check used when testing whether a node is walkable.
		/// </summary>
		OverlapSphere,
		TouchSphere,
		TouchCapsule,
		Raycast,
	}
}
