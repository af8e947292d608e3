"""This is a plain stand-in for the pump device, for running and testing the program without hardware.

Usage: python3 stubs/pump.py <link path> [--channels N]

Opens a pseudo-terminal, links its slave side at <link path>, prints "ready <path>" and answers the
serial protocol until killed. Mono needs the ptyserial.so shim (LD_PRELOAD) to open the link.
"""
import argparse
import math
import os
import re
import select
import signal
import sys
import time
import tty

MIN_FLOW, MAX_FLOW, MAX_RPM = 0.002, 68.0, 100.0
DEFAULT_DIAMETER = 0.13
FLOWRATE, VOLUME, VOLUMEPAUSE, TIME, TIMEPAUSE, VOLUMEOVERTIME, RPM = 1, 2, 3, 4, 5, 6, 7
MODE_COMMANDS = {"M": FLOWRATE, "N": TIME, "O": VOLUME, "P": TIMEPAUSE,
                 "Q": VOLUMEPAUSE, "G": VOLUMEOVERTIME, "L": RPM}
EXP_RE = re.compile(r"^([+-]?)(\d)\.?(\d*)[eE]?([+-]\d+)$")


def parse_exp(text):
    """"1250+1" (or "1250E+1") -> 12.5"""
    m = EXP_RE.match(text.strip())
    if not m:
        raise ValueError(text)
    return float("%s%s.%se%s" % (m.group(1), m.group(2), m.group(3) or "0", m.group(4)))


def fmt_exp(value):
    """12.5 -> "1250E+1" """
    mant, exp = ("%.3e" % max(value, 0.0)).split("e")
    return mant.replace(".", "") + "E" + exp[0] + str(int(exp[1:]))


def fmt_rpm(rpm):
    return str(int(round(rpm * 100))).zfill(6)


class Channel:
    def __init__(self):
        self.mode = FLOWRATE
        self.flow = 1.0           # ml/min
        self.rpm = 10.0
        self.volume = 1.0         # ml
        self.run_time = 600       # tenths
        self.pause_time = 0       # tenths
        self.cycles = 1
        self.direction = "J"
        self.rollers = 8
        self.diameter = DEFAULT_DIAMETER
        self.backsteps = 0
        self.cal_direction = "J"
        self.cal_target = 1.0     # ml
        self.cal_time = 600       # tenths
        self.cal_measured = 1.0
        self.cal_factor = 1.0
        self.cal_since = time.monotonic()
        self.total_volume = 0.0   # ml
        self.total_time = 0.0     # seconds
        self.total_revs = 0.0
        self.phases = []          # [state, seconds or None, ml/min, cycles left]; empty = idle
        self.next_status = 0.0

    def reset_settings(self):
        fresh = Channel()
        for keep in ("total_volume", "total_time", "total_revs", "cal_since"):
            setattr(fresh, keep, getattr(self, keep))
        self.__dict__.update(fresh.__dict__)

    def ml_per_rev(self):
        # Simple model: 100 RPM with the default tube gives the maximum flow rate.
        return MAX_FLOW / MAX_RPM * (self.diameter / DEFAULT_DIAMETER) ** 2 * self.cal_factor

    def running(self):
        return bool(self.phases)

    def start(self, now):
        if self.mode == RPM:
            rate = self.rpm * self.ml_per_rev()
        elif self.mode == VOLUMEOVERTIME:
            rate = self.volume / (self.run_time / 600.0) if self.run_time > 0 else 0.0
        else:
            rate = self.flow
        vol_secs = self.volume / rate * 60 if rate > 0 else 0.0
        run = {FLOWRATE: None, RPM: None, TIME: self.run_time / 10.0, VOLUME: vol_secs,
               VOLUMEOVERTIME: self.run_time / 10.0, TIMEPAUSE: self.run_time / 10.0,
               VOLUMEPAUSE: vol_secs}[self.mode]
        if self.mode in (TIMEPAUSE, VOLUMEPAUSE):
            self.phases = []
            for i in range(max(self.cycles, 1)):
                left = max(self.cycles, 1) - i
                self.phases += [["A", run, rate, left], ["B", self.pause_time / 10.0, 0.0, left]]
        else:
            self.phases = [["A", run, rate, 1]]
        self.next_status = now + 1.0

    def start_calibration(self, now):
        secs = self.cal_time / 10.0
        rate = self.cal_target / (secs / 60.0) if secs > 0 else 0.0
        self.phases = [["D", secs, rate, 1]]
        self.next_status = now + 1.0

    def advance(self, dt):
        """Runs dt seconds; returns True when the run has just ended."""
        while self.phases and dt > 0:
            phase = self.phases[0]
            step = dt if phase[1] is None else min(dt, phase[1])
            if phase[0] != "B":
                ml = phase[2] / 60.0 * step
                self.total_volume += ml
                self.total_time += step
                self.total_revs += ml / self.ml_per_rev()
            dt -= step
            if phase[1] is not None:
                phase[1] -= step
                if phase[1] <= 1e-9:
                    self.phases.pop(0)
                    if not self.phases:
                        return True
        return False

    def status(self, number):
        state, secs, rate, cycles = self.phases[0]
        secs = secs or 0.0
        ul = rate / 60.0 * secs * 1000 if state != "B" else 0.0
        return "^U%d|%s|%d|%d|%d\r\n" % (number, state, int(round(secs * 10)), int(round(ul)), cycles)


class Pump:
    def __init__(self, channels):
        self.count = channels
        self.channels = [Channel() for _ in range(4)]
        self.name = "Test pump"
        self.serial = "SN0001"
        self.language = 0
        self.out = []             # replies and events, written in order

    def stop(self, number):
        self.channels[number - 1].phases = []
        self.out.append("^X%d\r\n" % number)

    def tick(self, now, dt):
        for i, ch in enumerate(self.channels[:self.count], 1):
            if ch.running():
                if ch.advance(dt):
                    self.out.append("^X%d\r\n" % i)
                elif now >= ch.next_status:
                    ch.next_status += 1.0
                    self.out.append(ch.status(i))

    def handle(self, line, now):
        line = line.strip("\r\n")
        if len(line) < 2 or not line[0].isdigit():
            return "#"
        number, rest = int(line[0]), line[1:]
        if rest == "xFFFFF":
            return "#"
        size = 2 if rest.startswith("x") else 1
        cmd, text = rest[:size], rest[size:].strip()
        try:
            reply = self.system(number, cmd, text)
            if reply is None:
                if not 1 <= number <= self.count:
                    return "#"
                reply = self.channel(number, self.channels[number - 1], cmd, text, now)
        except (ValueError, ZeroDivisionError):
            return "#"
        return reply

    def system(self, number, cmd, text):
        if cmd == "xN":
            if text:
                self.name = text
                return "*"
            return re.sub(r"[-+*#^]", "", self.name) + "\r\n"
        if cmd == "xS":
            if text:
                self.serial = text
                return "*"
            return re.sub(r"[-+*#^]", "", self.serial) + "\r\n"
        if cmd == "xL":
            if text:
                value = int(text)
                if not 0 <= value <= 3:
                    return "+" if value > 3 else "-"
                self.language = value
                return "*"
            return "%d\r\n" % self.language
        if cmd == "xA":
            if text:
                value = int(text)
                if not 1 <= value <= 4:
                    return "+" if value > 4 else "-"
                for i in range(value + 1, self.count + 1):
                    if self.channels[i - 1].running():
                        self.stop(i)
                self.count = value
                return "*"
            return "%d\r\n" % self.count
        if cmd == "(":
            return "1.10\r\n"
        if cmd == "x!":
            return "2\r\n"
        if cmd in ("xE", "@"):
            return "*"
        if cmd == "xI":
            for i in range(1, self.count + 1):
                if self.channels[i - 1].running():
                    self.stop(i)
            return "*"
        if cmd == "0" and number == 0:
            for i in range(1, 5):
                if self.channels[i - 1].running() and i <= self.count:
                    self.stop(i)
                self.channels[i - 1].reset_settings()
            self.name, self.language = "Test pump", 0
            return "*"
        return None

    def channel(self, number, ch, cmd, text, now):
        if cmd in MODE_COMMANDS:
            ch.mode = MODE_COMMANDS[cmd]
            return "*"
        if cmd == "xM":
            return "%d\r\n" % ch.mode
        if cmd in ("J", "K"):
            ch.direction = cmd
            return "*"
        if cmd == "xD":
            return ch.direction + "\r\n"
        if cmd == "H":
            ch.start(now)
            return "*"
        if cmd == "I":
            self.stop(number)
            return "*"
        if cmd == "0":
            if ch.running():
                self.stop(number)
            ch.reset_settings()
            return "*"
        if cmd == "f":
            if not text:
                return fmt_exp(ch.flow) + "\r\n"
            value = parse_exp(text)
            if value > MAX_FLOW:
                return "+"
            if value < 0 or 0 < value < MIN_FLOW:
                return "-"
            ch.flow = value
            return "*"
        if cmd == "S":
            if not text:
                return fmt_rpm(ch.rpm) + "\r\n"
            value = int(text) / 100.0
            if value > MAX_RPM:
                return "+"
            if value < 0:
                return "-"
            ch.rpm = value
            return "*"
        if cmd == "!":
            return fmt_exp(MAX_FLOW) + "\r\n"
        # Plain stored values: command -> (attribute, parse, format)
        plain = {"v": ("volume", parse_exp, fmt_exp), "xT": ("run_time", int, str),
                 "xP": ("pause_time", int, str), "\"": ("cycles", int, str),
                 "xB": ("rollers", int, str), "+": ("diameter", parse_exp, fmt_exp),
                 "%": ("backsteps", int, str), "xU": ("cal_target", parse_exp, fmt_exp),
                 "xW": ("cal_time", int, str)}
        if cmd in plain:
            attr, parse, fmt = plain[cmd]
            if not text:
                return fmt(getattr(ch, attr)) + "\r\n"
            value = parse(text)
            if value < 0:
                return "-"
            if cmd == "%" and value > 100:
                return "+"
            if cmd == "xB" and value < 1:
                return "-"
            if cmd == "+" and value == 0:
                return "-"
            setattr(ch, attr, value)
            return "*"
        if cmd == "xC":
            return "%d\r\n" % int(ch.total_revs)
        if cmd == "xG":
            return fmt_exp(ch.total_volume) + "\r\n"
        if cmd == "xJ":
            return "%d\r\n" % int(ch.total_time * 10)
        if cmd in ("xQ", "xH", "xK"):
            attr = {"xQ": "total_revs", "xH": "total_volume", "xK": "total_time"}[cmd]
            setattr(ch, attr, 0.0)
            return "*"
        if cmd == "xR":
            if not text:
                return ch.cal_direction + "\r\n"
            if text not in ("J", "K"):
                return "#"
            ch.cal_direction = text
            return "*"
        if cmd == "xY":
            ch.start_calibration(now)
            return "*"
        if cmd == "xZ":
            self.stop(number)
            return "*"
        if cmd == "xV":
            if not text:
                return fmt_exp(ch.cal_measured) + "\r\n"
            value = parse_exp(text)
            if value <= 0:
                return "-"
            ch.cal_measured = value
            ch.cal_factor *= ch.cal_target / value
            ch.cal_since = now
            return "*"
        if cmd == "xX":
            return "%d\r\n" % int(now - ch.cal_since)
        if cmd in ("xv", "xw"):
            volume, rate = text.split("|")
            volume = parse_exp(volume)
            rate = parse_exp(rate) if cmd == "xv" else int(rate) / 100.0 * ch.ml_per_rev()
            return "%d\r\n" % (int(round(volume / rate * 600)) if rate > 0 else 0)
        return "#"


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the pump device on a pseudo-terminal.")
    parser.add_argument("link", help="path of the symlink to create for the pty slave")
    parser.add_argument("--channels", type=int, default=4, choices=range(1, 5), metavar="N",
                        help="channel count, 1..4 (default 4)")
    parser.add_argument("--reply-delay", type=float, default=0, metavar="SECONDS",
                        help="time the pump takes to answer each command (default 0)")
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    os.set_blocking(master, False)
    slave_name = os.ttyname(slave)
    link = os.path.abspath(args.link)
    if os.path.islink(link):
        os.unlink(link)
    os.symlink(slave_name, link)

    def finish(*_):
        if os.path.islink(link) and os.readlink(link) == slave_name:
            os.unlink(link)
        sys.exit(0)

    signal.signal(signal.SIGTERM, finish)
    signal.signal(signal.SIGINT, finish)
    print("ready " + link, flush=True)

    pump = Pump(args.channels)
    inbuf, outbuf = b"", b""
    last = time.monotonic()
    while True:
        readable, writable, _ = select.select([master], [master] if outbuf else [], [], 0.1)
        now = time.monotonic()
        if readable:
            try:
                inbuf += os.read(master, 4096)
            except (BlockingIOError, OSError):
                pass
            while b"\r" in inbuf:
                line, inbuf = inbuf.split(b"\r", 1)
                line = line.decode("latin-1").lstrip("\n")
                if line.strip():
                    time.sleep(args.reply_delay)
                    mark = len(pump.out)  # events raised by the command go after its reply
                    pump.out.insert(mark, pump.handle(line, now))
        pump.tick(now, now - last)
        last = now
        if pump.out:
            outbuf += "".join(pump.out).encode("latin-1")
            pump.out = []
            outbuf = outbuf[-65536:]  # nobody reading: keep only the newest
        if outbuf:
            try:
                outbuf = outbuf[os.write(master, outbuf):]
            except BlockingIOError:
                pass


if __name__ == "__main__":
    main()
