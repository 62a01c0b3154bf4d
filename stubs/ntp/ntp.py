#!/usr/bin/env python3
"""Stand-in for the public NTP pool that 001_AdjustService's clock job asks (not reachable here).
Answers each NTP client request on UDP port 123 of 127.0.0.1 (needs root) with this machine's time
plus an offset in seconds, so a run can show the service correcting a clock that is off.
Usage: python3 stubs/ntp/ntp.py [offset_seconds]"""
import socket, struct, sys, time

offset = float(sys.argv[1]) if len(sys.argv) > 1 else 0
sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
sock.bind(("127.0.0.1", 123))
while True:
    data, peer = sock.recvfrom(512)
    if len(data) < 48 or data[0] & 7 != 3:
        continue
    now = time.time() + offset + 2208988800  # seconds since 1900
    stamp = struct.pack("!II", int(now), int(now % 1 * 2**32))
    # LI 0, version 4, mode 4 (server); stratum 1; poll; precision; delay; dispersion; reference id;
    # reference, originate (the request's transmit stamp), receive and transmit timestamps.
    reply = struct.pack("!BBbbII4s", 0x24, 1, data[2], -20, 0, 0, b"LOCL") + stamp + data[40:48] + stamp + stamp
    sock.sendto(reply, peer)
