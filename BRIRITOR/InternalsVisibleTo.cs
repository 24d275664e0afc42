// Lets the tests reach the parts' internal classes (019 ConfigurateManager, 038 NativeModuleGuard).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
