@rem Stand-in translator CATIA5_NX: the Configuration Manager only checks that this file exists.
