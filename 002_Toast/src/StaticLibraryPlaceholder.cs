class StaticLibraryPlaceholder { } // needed to bug Xcode that needs a second file in the static library
