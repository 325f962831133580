#pragma warning disable 1591

namespace ZalvaLix.Droid {
	
	
	/// <summary>Aapt generated file, only change if you know what you are doing! This file will also just be overwritten when building project</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.1.111")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
