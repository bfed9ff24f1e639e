#!/usr/bin/env python3
"""Stand-in sensor: a plain replacement for the water-quality sensor that these machines lack.

It makes a pseudo-terminal, links a port name that the program lists (default /dev/ttyUSB5) to
it, and serves one sensor at one address over Modbus RTU: 03 reads answered in byte order 1
(low word first), 06 writes echoed, 16 writes answered with their first six bytes, all with a
real CRC. It holds a bank of floats (fvalue[i] is registers 2i and 2i+1) with plausible readings
for its type code and stores what is written: a 06 write sets the float holding that register
to the whole number written (register 20 also changes the address it answers to), a 16 write
stores its floats in the byte order held at register 50. Frames for other addresses or with a
bad CRC are ignored. Every request is printed; a line "index=value" on its input changes
fvalue[index] while it runs.

    python3 stubs/sensor.py --type 971 [--address 1] [--port /dev/ttyUSB5]
"""
import argparse
import os
import pty
import select
import signal
import struct
import sys
import tty

BANK = 64


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def with_crc(frame):
    c = crc16(frame)
    return bytes(frame) + bytes([c & 0xFF, c >> 8])


def kind_of(code):
    """The type ranges the program identifies by (timer2)."""
    if code == 1001:
        return 'CO2'
    if 970 <= code <= 974:
        return 'PH'
    if 975 <= code <= 979:
        return 'ORP'
    if code < 3 or code in (50, 51) or 950 <= code <= 959:
        return 'EC'
    if 100 <= code <= 105:
        return 'T'
    if 700 <= code <= 705:
        return 'SALT'
    if code == 70 or 835 <= code <= 839:
        return 'CORR'
    if 900 <= code <= 905:
        return 'DO'
    if 930 <= code <= 935:
        return 'TUB'
    return None


def float_order(code, version):
    """The byte order the program picks for 16-writes once it has identified the code."""
    kind = kind_of(code)
    if kind == 'PH':
        return 0 if code == 970 else 1
    if kind == 'ORP':
        return 0 if code in (975, 977) else 1
    if kind == 'EC':
        return 1 if code >= 952 or version > 2019 else 0
    first = {'T': [100], 'SALT': [700, 701], 'CORR': [835], 'DO': [900]}
    if kind in first:
        return 0 if code in first[kind] else 1
    return 1 if kind == 'TUB' else 0


READINGS = {
    'PH': {0: 7.02, 1: -1.2, 2: 25.0, 3: -59.16, 4: 414.12, 5: -59.16, 6: 414.12, 7: 7.0, 16: 14.0},
    'ORP': {0: 235.0, 1: 235.0, 2: 25.0, 3: 1.0, 4: 0.0, 5: 1.0, 6: 0.0, 16: 2000.0},
    'EC': {0: 1.413, 1: 1.413, 2: 25.0, 5: 1.0, 6: 0.02, 16: 2.0},
    'SALT': {0: 35.0, 1: 53.0, 2: 25.0, 5: 1.0, 6: 0.02, 16: 50.0},
    'DO': {0: 8.26, 1: 30.0, 2: 25.0, 3: 0.02, 6: 101.325, 18: 0.001, 19: -0.1, 20: 40.0, 16: 20.0},
    'T': {0: 25.0},
    'TUB': {0: 12.5, 1: 812.0, 16: 100.0},
    'CO2': {0: 420.0, 16: 2000.0},
    'CORR': {0: 0.052, 1: 3.4, 16: 1.0},
}


class Sensor:
    def __init__(self, code, address):
        self.address = address
        self.fvalue = [0.0] * BANK
        for i, v in READINGS[kind_of(code)].items():
            self.fvalue[i] = v
        self.fvalue[12] = 3.0
        self.fvalue[14] = float(code)
        self.fvalue[15] = 2020.101
        self.fvalue[25] = float(float_order(code, self.fvalue[15]))

    def words(self, i):
        """Registers 2i and 2i+1, low word first (byte order 1)."""
        abcd = struct.pack('>f', self.fvalue[i])
        return abcd[2:] + abcd[:2]

    def answer(self, frame):
        fn = frame[1]
        reg = frame[2] << 8 | frame[3]
        if fn == 3:
            count = frame[4] << 8 | frame[5]
            print(f'03 read  reg {reg} count {count}', flush=True)
            data = b''.join(self.words(i) for i in range(BANK))
            data = (data + bytes(2 * (reg + count)))[2 * reg:2 * (reg + count)]
            return with_crc(bytes([self.address, 3, len(data)]) + data)
        if fn == 6:
            value = frame[4] << 8 | frame[5]
            print(f'06 write reg {reg} = {value}', flush=True)
            if reg // 2 < BANK:
                self.fvalue[reg // 2] = float(value)
            reply = bytes(frame)
            if reg == 20:
                self.address = value
            return reply
        n = frame[6] // 4
        order = int(self.fvalue[25])
        floats = []
        for k in range(n):
            b = frame[7 + 4 * k:11 + 4 * k]
            floats.append(struct.unpack('>f', b if order == 0 else b[2:] + b[:2])[0])
            if reg // 2 + k < BANK:
                self.fvalue[reg // 2 + k] = floats[-1]
        print(f'16 write reg {reg} = {[round(f, 6) for f in floats]}', flush=True)
        return with_crc(frame[:6])


def frame_length(buf):
    """Length of the request at the start of buf, or 0 while it is incomplete."""
    if len(buf) < 2:
        return 0
    if buf[1] in (3, 6):
        return 8 if len(buf) >= 8 else 0
    if buf[1] == 16:
        if len(buf) < 7 or len(buf) < 9 + buf[6]:
            return 0
        return 9 + buf[6]
    return 1


def main():
    ap = argparse.ArgumentParser(description='Stand-in Modbus sensor on a pseudo-terminal.')
    ap.add_argument('--type', type=int, required=True, help='type code, read from fvalue[14]')
    ap.add_argument('--address', type=int, default=1)
    ap.add_argument('--port', default='/dev/ttyUSB5', help='link made to the pseudo-terminal')
    args = ap.parse_args()
    if kind_of(args.type) is None:
        sys.exit(f'type code {args.type} is none the program identifies')
    sensor = Sensor(args.type, args.address)
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    print(f'{kind_of(args.type)} sensor, type {args.type}, address {args.address}, on {args.port}', flush=True)
    inputs = [master, sys.stdin]
    buf = b''
    try:
        while True:
            for src in select.select(inputs, [], [])[0]:
                if src is sys.stdin:
                    line = sys.stdin.readline()
                    if not line:
                        inputs.remove(sys.stdin)
                    elif '=' in line:
                        i, v = line.split('=', 1)
                        sensor.fvalue[int(i)] = float(v)
                        print(f'fvalue[{int(i)}] = {float(v)}', flush=True)
                    continue
                buf += os.read(master, 1024)
                while (n := frame_length(buf)):
                    frame = buf[:n]
                    if n < 8 or crc16(frame[:-2]) != (frame[-1] << 8 | frame[-2]):
                        buf = buf[1:]  # no good frame starts here: move on a byte
                        continue
                    buf = buf[n:]
                    if frame[0] == sensor.address:
                        os.write(master, sensor.answer(frame))
    finally:
        if os.path.islink(args.port):
            os.remove(args.port)


if __name__ == '__main__':
    main()
