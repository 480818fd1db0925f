/* Stand-in for the dongle's native library (U3DogDLL). No dongle is present on this machine:
   OpenU3DogDevice reports no device (0), and every other call reports an error. */
#define NO_DONGLE 0xFF

unsigned char OpenU3DogDevice(void) { return 0; }

unsigned char ReadID(unsigned char *buf) { (void)buf; return NO_DONGLE; }

unsigned char U3DogTirpleDes(int mode, unsigned char *id, int count, unsigned char *buf, unsigned char *dest)
{
    (void)mode; (void)id; (void)count; (void)buf; (void)dest;
    return NO_DONGLE;
}

unsigned char StatusAuthen(unsigned char *buf) { (void)buf; return NO_DONGLE; }

unsigned char AuthenModule(unsigned char *buf) { (void)buf; return NO_DONGLE; }
