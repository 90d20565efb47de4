@rem Stand-in translator NX_JT: the Configuration Manager only checks that this file exists.
