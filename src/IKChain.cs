using UnityEngine;

public class IKChain  : MonoBehaviour {
		
		// The target is the point that the IK chain tries to reach
		public Transform target;
		
		// The from and to bone references specifies the IK chain to be solved
		// from, has to be a parent of to, up the transform hieararchy
		public Transform from;
		public Transform to;
		
		// Implements the particular IK solving algorithm
		private IKSolver ikSolver;
		
		
		// The IK weight specifies to what extent the chain will try to reach the target 
		// 0 is no ik, 1 is the fully effective final position, and values inbetween yield
		// an interpolation like direct linear interpolation without regard for the laws
		// of forward/inverse kinematics (rotation will blend Slerp, end point lerp)
		public float weight = 1;
		
		// Get the transform chain between to transforms presumably with one
		// being in the hierarchy below the other
		public Transform[] GetTransformChain (Transform upper, Transform lower) 
{
			
			// First we figure out how many levels we should get
			// The way it works is that we start with "lower"
			// and then go up the parent hierarchy until we reach upper
			Transform current = lower;
			// Counts both ends: lower two levels below upper gives 3, and lower equal to upper
			// gives 1. Upper must be lower itself or one of its ancestors.
			int len = 1;
			while (current != upper) {
				current = current.parent;
				len++;
			}
			
			// Allocate array of proper length
			Transform[] transforms = new Transform[len];	
			
			// Then write the transforms into the array and return it
			current = lower;
			for (int i = 0; i < len; i++) {
				// Filled from the end, so index 0 is upper and the last entry is lower.
				transforms[len - 1 - i] = current;
				current = current.parent;		
			}
			
			return transforms;
		}

		void  Start ()
{
			
			// Find the propoer IK solver to use
			ikSolver = new IK1JointAnalytic();
		}
					 
		void  LateUpdate ()
{
			
			// After animation, perform ik
			if (to && from && target)
{
				
				// Find the proper global target position: Lerp (endpointPosition, target, ikweight)
				Vector3 globalTargetPosition = target.position * weight + to.position * (1-weight);
				
				// Solve the IK chain
				ikSolver.Solve( GetTransformChain (from, to), globalTargetPosition );
				
				// Interpolate between the ik derived rotation and the animation derived rotation (target)
				to.rotation = Quaternion.Lerp(to.rotation, target.rotation, weight);
				
			}
		}
		
	}
