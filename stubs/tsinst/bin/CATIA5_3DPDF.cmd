@rem Stand-in translator CATIA5_3DPDF: the Configuration Manager only checks that this file exists.
