/*
 * Gives static access to one process-wide IOsDependentDependencyResolver and forwards Resolve<T>
 * calls to it. On first use the instance is created lazily by scanning all assemblies for exactly
 * one concrete implementing type, and SetInstance can replace it at any time.
 */
using System;
using System.Linq;

namespace Ozeki.Common
{
    internal class CommonDependencyResolver {
    private static IOsDependentDependencyResolver _instance;
    
    public static T Resolve<T>() where T:class {
        return Instance.Resolve<T>();
    }
	
	private static IOsDependentDependencyResolver Instance {
		get {
    		if( _instance != null )
			{
				return _instance;
    		}
        
    		// The second null check under the lock stops two first callers racing here from each
    		// creating a resolver.
    		lock( _sync )
            {
                if( _instance != null )
            	{
            		return _instance;
    			}
				
        		_instance = FindOsDependentDependencyResolver();
        		return _instance;
    		}
		}
	}
    
    public static void SetInstance( IOsDependentDependencyResolver dependencyResolver ) {
    	_instance = dependencyResolver;
    }
	
    private static IOsDependentDependencyResolver FindOsDependentDependencyResolver() {
		Type depResolverInterface = typeof(IOsDependentDependencyResolver);
		var allTypes = OzReflection.FindDerivedTypesInAllAssemblies(depResolverInterface, false);
		var candidateTypes = from t in allTypes where depResolverInterface.IsAssignableFrom(t) && !t.IsInterface select t;
		Type[] candidateTypesEvaluated = candidateTypes.ToArray();
		int candidateTypesCount = candidateTypesEvaluated.Length;
		// Zero candidates and more than one both throw, so a second implementation anywhere makes
		// the first lookup fail.
		if(candidateTypesCount != 1) { 
			throw new Exception("Failed to load OS dependent dependency resolver."); 
		}
		Type selectedCandidateType = candidateTypesEvaluated[0];
		// Activator.CreateInstance needs the chosen type to have a public parameterless
		// constructor.
		var result = (IOsDependentDependencyResolver)Activator.CreateInstance( selectedCandidateType );
    	return result;
	}    

    private CommonDependencyResolver() {
    }
	  
    private static readonly object _sync = new object();
}
}
