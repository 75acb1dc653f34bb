#!/usr/bin/env python3
"""Stand-in for the target board running the serial bootloader, worked out from the program's
Comm1_DataReceived, SendFlashPage, SendEEpromByte and SendLockBit (Python 3 standard library only).

It makes a pseudo-terminal in raw mode and links it under the port name in the folder it runs in
(COM3 is ./COM3, which the program opens). It waits for "RESET", plays one session and waits for
the next: 'U' and its echo; the identity codes; '>' and '<'; '!' for each flash page until the
FF FF end marker, '@' when a page's sum does not match; ')' and '!' for each EEPROM byte until
FF FF; '%' and the lock byte with its complement. What it received goes into the image files,
with 0xFF wherever nothing was sent, and it prints one line a phase."""
import argparse
import os
import pty
import tty

PAGE_SIZES = {"Q": 32, "R": 64, "S": 128, "T": 256, "V": 512}
FLASH_SIZES = {"g": 1, "h": 2, "i": 4, "l": 8, "m": 16, "n": 32, "o": 64, "p": 128, "q": 256, "r": 40}
EEPROM_SIZES = {".": 64, "/": 128, "0": 256, "1": 512, "2": 1024, "3": 2048, "4": 4096}


class Line:
    def __init__(self, port):
        self.master, self.slave = pty.openpty()
        tty.setraw(self.slave)
        if os.path.lexists(port):
            os.remove(port)
        os.symlink(os.ttyname(self.slave), port)

    def send(self, data):
        os.write(self.master, data)

    def read(self, count):
        data = b""
        while len(data) < count:
            data += os.read(self.master, count - len(data))
        return data

    def expect(self, data):
        got = self.read(len(data))
        if got != data:
            raise SystemExit("expected %r, got %r" % (data, got))

    def wait_for_reset(self):
        last = b""
        while last != b"RESET":
            last = (last + self.read(1))[-5:]


def session(line, args):
    page_size = PAGE_SIZES[args.identity[1]]
    flash = bytearray(b"\xff" * (FLASH_SIZES[args.identity[3]] * 1024))
    eeprom = bytearray(b"\xff" * EEPROM_SIZES[args.identity[4]])
    resend = list(args.resend)

    line.send(b"U")
    line.expect(b"U")
    line.send(args.identity.encode("latin-1"))
    line.send(b">")
    line.expect(b"<")
    pages = 0
    line.send(b"!")
    while True:
        high, low = line.read(2)
        if (high, low) == (0xFF, 0xFF):
            break
        number = (high << 8) + low
        page = line.read(page_size)
        total = line.read(1)[0]
        if sum(page) & 0xFF != total or number in resend:
            if number in resend:
                resend.remove(number)
            line.send(b"@")
            continue
        flash[number * page_size:(number + 1) * page_size] = page
        pages += 1
        line.send(b"!")
    print("flash: %d pages" % pages, flush=True)

    count = 0
    line.send(b")!")
    while True:
        high, low = line.read(2)
        if (high, low) == (0xFF, 0xFF):
            break
        data, total = line.read(2)
        if (high + low + data) & 0xFF != total:
            line.send(b"@")
            continue
        eeprom[(high << 8) + low] = data
        count += 1
        line.send(b"!")
    print("eeprom: %d bytes" % count, flush=True)

    line.send(b"%")
    lock, complement = line.read(2)
    with open(args.flash, "wb") as f:
        f.write(flash)
    with open(args.eeprom, "wb") as f:
        f.write(eeprom)
    print("lock: %02X %02X %s" % (lock, complement, "ok" if lock ^ complement == 0xFF else "complement wrong"), flush=True)


def main():
    parser = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    parser.add_argument("--port", default="COM3", help="name of the link to make in this folder (default COM3)")
    parser.add_argument("--identity", default="ESdn2",
                        help="codes for device, page size, boot size, flash size and EEPROM size, as the program "
                             "decodes them (default ESdn2: Mega 32, 128-byte pages, 1k words boot, 32k flash, 1k EEPROM)")
    parser.add_argument("--flash", default="flash.bin", help="file for the flash image received")
    parser.add_argument("--eeprom", default="eeprom.bin", help="file for the EEPROM image received")
    parser.add_argument("--resend", type=int, action="append", default=[],
                        help="ask for this flash page once more, as if it had arrived garbled (may be repeated)")
    args = parser.parse_args()
    line = Line(args.port)
    print("%s ready, waiting for RESET" % args.port, flush=True)
    while True:
        line.wait_for_reset()
        print("RESET", flush=True)
        session(line, args)


if __name__ == "__main__":
    main()
